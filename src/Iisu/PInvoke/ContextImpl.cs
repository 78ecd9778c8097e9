/*
 * Holds one native context pointer, obtained in the constructor and handed to SkContext_finalize
 * in the finalizer, and creates handles that keep a link back to this context. The parameterless
 * CreateHandle fills a configuration with fixed defaults and forwards to the configuration
 * overload. That overload and the configurator overload both pass this context into a new
 * HandleImpl. RegisterHandle gives the handle's native pointer to the native context and then sets
 * the handle's Context to this object. Configurators and empty configurations are built without
 * touching the native context.
 */
using System;
using Iisu.PInvoke.Interop;


namespace Iisu.PInvoke
{
	internal class ContextImpl : IContext
	{
		private readonly IntPtr _contextPtr;

		public ContextImpl()
		{

			// The native call fills _contextPtr. A failing code is turned into an exception and
			// thrown, so a caller never receives a context whose pointer was not set.
			ErrorC rc = IisuFunctions.Iisu.iisu_getContext( out _contextPtr );
			if ( !rc.Success )
				throw rc.CreateException() ;	

		}

		///<summary>Kept for backward compatibility with Iisu 1.5</summary>
		///<remarks> Currently calls a method with default configuration parameters which look for a 
		///default iisu context.
		///New class <code>IHandleConfiguration</code> is available to provide support for multiple Context</remarks> 
		
		[Obsolete]
		public IHandle CreateHandle()
		{
			// Fixed defaults: local mode, file names with no directory part, and logging to
			// standard output. The bin directory is looked up again on every call through
			// Iisu.GetIisuBinDir.
			IHandleConfiguration config = new HandleConfigurationImpl();
			config.IsLocal = true;
			config.ConfigFileName = "iisu_config.xml";
			config.IisuBinDir = Iisu.GetIisuBinDir();
			config.ParamSettingFile = "param_settings.xml";
			config.LayersToLoad = "" ;
			config.LogToStdout = true ;
			config.LogFileName = "";        
			return CreateHandle( config );
		}

		///<summary>Creates an Handle from an HandleConfiguration.</summary>
		///<param name="handleConfiguration">an well configured <code>IHandleConfiguration</code> object.</param>
		///<returns>An new <code>IHandle</code>.</returns>
		/// 
		public IHandle CreateHandle(IHandleConfiguration handleConfiguration)
		{
			return new HandleImpl( this, handleConfiguration );
		}

		public IHandle CreateHandle(IApplicationConfigurator configurator)
		{
			return new HandleImpl( this, configurator);
		}

		public IntPtr ContextPtr
		{
			get { return _contextPtr; }
		}

		void UnityFix()
		{
			// The environment variable is set only when the type name UnityEngine.Vector3
			// resolves. The variable is process-wide, so any native code in the same process that
			// reads it later sees the value.
			Type unityVec = Type.GetType("UnityEngine.Vector3");
			if ( unityVec != null ) {
				System.Environment.SetEnvironmentVariable("IISU_UNITY_FIX", "true");
			}
		}

		/// Creates a <code> IApplicationConfigurator </code> from an xml file that respects the format of iisuApplication.xml.
		/// <param name="applicationConfigFile"> Name of the xml file. </param>
		/// <returns> The <code> IApplicationConfigurator </code> which contains the Handle configuration definition.</returns>
		/// <remarks> A new Context object should be instanciated to create an IHandle from an IApplicationConfigurator .</remarks>

		public IApplicationConfigurator CreateConfigurator(String applicationConfigFile)
		{
			return new ConfiguratorImpl(applicationConfigFile);
		}

		/// Creates a new, empty <code> IHandleConfiguration </code>.
		/// <returns> The <code> IHandleConfiguration </code> which contains the Handle configuration definition.</returns>
		/// <remarks> A new Context object should be instanciated to create an IHandle from an IHandleConfiguration .</remarks>

		public IHandleConfiguration CreateHandleConfiguration()
		{
			return new HandleConfigurationImpl();
		}


		/// Flush the logs.
		public void FlushLogs()
		{
			ErrorC rc = ContextFunctions.SkContext_flushLogs(_contextPtr);
			if (!rc.Success)
			{
				throw rc.CreateException();
			}
		}

		public void RegisterHandle(IHandle handle)
		{
			// The cast to HandleImpl means a handle from any other IHandle implementation throws
			// InvalidCastException before the native call is made.
			ErrorC rc = ContextFunctions.SkContext_registerHandle( ContextPtr, ((HandleImpl)handle).HandlePtr);
			if ( !rc.Success )
				throw rc.CreateException() ;
			((HandleImpl)handle).Context = this;
		}


		/// <summary>
		/// Runs on the finalizer thread at an unspecified time after the object becomes
		/// unreachable. A registered handle stores this context in its Context property, so the
		/// context is not finalized while that handle is still reachable.
		/// </summary>
		~ContextImpl()
		{
			ErrorC rc = ContextFunctions.SkContext_finalize(_contextPtr);
			if ( !rc.Success )
				rc.CreateException() ;
		}

	};
}
