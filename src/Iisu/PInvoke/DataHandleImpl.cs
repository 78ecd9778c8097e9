/*
 * Binds one named data path on a device to a typed managed view. The constructor asks the device
 * for the path's type description, registers the path and keeps the returned id. Every later read,
 * auto-update toggle and unregister goes through that id, and Value fetches the native value and
 * converts it to T on each access.
 */
using System;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
	class DataHandleImpl<T> : IDataHandle<T>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">the device handle used. Should not be null.</param>
		/// <param name="path">the path to the data</param>
		public DataHandleImpl(DeviceImpl device, String path)
		{
			_device = device;
			_path = path;
			// Type info is fetched before registration because RegisterData takes it. The
			// registration status is kept for Valid, and a failed registration does not throw.
			_typeInfo = device.GetDataTypeInfo(_path);
			_status = device.RegisterData(path, _typeInfo, out _dataId);
			_typeName = device.GetDataType(path);
			_isTValueType = typeof(T).IsValueType;
			_isTArray = typeof(T).IsArray;
			_isTImage = EventManagerImpl.ManagedDataFactory.IsImage(_typeInfo);
			_isTString = EventManagerImpl.ManagedDataFactory.IsString(_typeInfo);
		}

		#region IDataHandle<T> Members

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		public bool Valid
		{ get { return _status.Success; } }

		/// <summary>
		/// Gets the _path to this iisuData.
		/// </summary>
		/// <value>The _path to this iisuData.</value>
		public string Path
		{ get { return _path; } }

		/// <summary>
		/// Gets the value of this iisuData.
		/// </summary>
		/// <value>The value of this iisuData.</value>
		public T Value
		{
			get
			{
				IntPtr v;
				ErrorC status = _device.GetData(_dataId, _typeInfo, out v);
				// A failed read returns default(T) instead of throwing and leaves the last good
				// value in _data unchanged.
				if (!status.Success)
				{
					return default(T);
				}
				_data = (T)EventManagerImpl.ManagedDataFactory.ConvertFromNativeToManaged(v, _typeInfo, typeof(T));
				return _data;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this iisuData is autoupdated.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this iisuData is autoupdated; otherwise, <c>false</c>.
		/// </value>
		public bool IsDataAutoupdated
		{
			get { return _device.IsDataAutoUpdated(_dataId); }
			set { _device.SetDataAutoUpdated(_dataId, value); }
		}

		/// <summary>
		/// Get the meta information.
		/// </summary>
		/// <returns>The meta Information</returns>
		public IMetaInfo GetMetaInfo()
		{
			return _device.GetMetaInfo(Path);
		}

		public void Unregister()
		{
			_device.UnregisterData(_dataId);
		}

		#endregion

		public override String ToString()
		{
			// Reading Value here makes a native call, so printing a handle fetches fresh data.
			return string.Format("[DataHandleImpl] Path:\"{0}\" Value:{1}",
				this._path,
				this.Value);
		}
		readonly DeviceImpl _device;
		readonly bool _isTValueType;
		readonly bool _isTArray;
		readonly bool _isTImage;
		readonly bool _isTString;
		readonly string _typeName;
		readonly string _path;
		T _data = default(T);
		ErrorC _status;
		readonly int _dataId;
		public TypeInfoC _typeInfo;
	}
}
