using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
#if !STANDALONE
using Microsoft.Win32;
#endif

namespace FlexNet
{
    class Feature
    {
        public enum ReturnValues
        {
            [Description("Success")]
            success,
            [Description("Routine failed")]
            failed,
            [Description("Invalid handler")]
            jobhandleNull,
            [Description("Null pointer")]
            pointerNull
        }


        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_checkout(string FeatureName, string FeatureVersion, int NumberOfLicenses);
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_checkin(string FeatureName);
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_heartbeat();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static System.IntPtr FNP_errstring();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_perror(string szErrStr);
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_InitHandle();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_CreateJob();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_SetAttr(string LicPath);
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_CleanupHandle();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static ReturnValues FNP_FreeJob();
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static IntPtr FNP_GetVersion();

        public const string DefaultVersion = "1206260360";
        public const int DefaultQuantity = 1;

        public static ReturnValues CheckOut(string feature)
        {
            return CheckOut(feature, Feature.DefaultVersion, Feature.DefaultQuantity);
        }

        public static ReturnValues CheckOut(string feature, int quantity)
        {
            return CheckOut(feature, Feature.DefaultVersion, quantity);
        }

        public static void InitializeHandle()
        {
            Feature.ReturnValues resultInit = FNP_InitHandle();

            if (resultInit != ReturnValues.success)
                throw new APIError(CommonLibrary.GetDescriptionForEnum(resultInit));
        }

        public static void CreateJob()
        {
            Feature.ReturnValues resultCreateJob = FNP_CreateJob();
            if (resultCreateJob != ReturnValues.success)
                throw new APIError(CommonLibrary.GetDescriptionForEnum(resultCreateJob));
        }

        public static void SetAttribute()
        {
            Feature.ReturnValues resultSetAttr = FNP_SetAttr(".");
            if (resultSetAttr != ReturnValues.success)
                throw new APIError(CommonLibrary.GetDescriptionForEnum(resultSetAttr));
        }

        public static string GetVersion()
        {
            IntPtr ptrVersion = FNP_GetVersion();
            return Marshal.PtrToStringAnsi(ptrVersion);
        }

        public static void FreeJob()
        {
            FNP_FreeJob();
        }

        public static void CleanupHandle()
        {
            FNP_CleanupHandle();
        }

        public static ReturnValues CheckOut(string feature, string version, int quantity)
        {
            return FNP_checkout(feature, version, quantity);
        }

        public static void CheckIn(string feature)
        {
            Feature.ReturnValues result = FNP_checkin(feature);

            if (result != ReturnValues.success)
                throw new APIError(CommonLibrary.GetDescriptionForEnum(result));
        }

        public static string GetErrorString()
        {
            IntPtr ret = FNP_errstring();
            if(ret == IntPtr.Zero)
                return "Invalid Handle";
            return Marshal.PtrToStringAnsi(ret);
        }

        internal class APIError : FlexeraException
        {
            public APIError() { }
            public APIError(string message)
                : base(message)
            { }
        }
    }
}
