/*
 * Contracts that describe images. PixelType and ImageDepthType name channel layouts and sample
 * formats. IImageInfos exposes an image's size and format, and IImageData pairs those infos with a
 * raw buffer pointer that can be resized, cloned or copied.
 */
namespace Iisu.Data
{
    public enum PixelType
    {
        GrayPixel,
        RgbPixel,
        RgbaPixel,
        ArgbPixel,
        AbgrPixel,
        BgraPixel,
        Yuv422Pixel,
        CustomPixel
    }

    public enum ImageDepthType
    {
        ImageDepth1U,
        ImageDepth8U,
        ImageDepth8S,
        ImageDepth16U,
        ImageDepth16S,
        ImageDepth32S,
        ImageDepth32F,
        /// <summary>
        /// ImageDepthMax follows the seven depth formats as ordinal 7.
        /// </summary>
        ImageDepthMax
    }
    public interface IImageInfos
    {
        uint Width
        {
            get;
            set;
        }

        uint Height
        {
            get;
            set;
        }

        uint NumberOfChannels
        {
            get;
            set;
        }

        ImageDepthType DepthType
        {
            get;
            set;
        }

        /// <summary>
        /// Only the four properties above are settable; the bit and byte sizes below are read-only.
        /// A change of format therefore goes through Width, Height, NumberOfChannels or DepthType.
        /// </summary>
        uint BitsDepth
        {
            get;
        }

        uint BytesDepth
        {
            get;
        }

        uint BytesWidth
        {
            get;
        }

        uint BytesPerPixel
        {
            get;
        }

        uint BytesRaw
        {
            get;
        }

        bool IsFloating
        {
            get;
        }

        PixelType PixelType
        {
            get;
        }
    }

    public interface IImageData
    {
        void Resize(
        IImageInfos infos,
            bool forceReallocation);

        IImageInfos ImageInfos { 
            get; 
         }

        System.IntPtr Raw
        {
            get;
        }

        IImageData Clone();

        void CopyFrom(IImageData image);
    }
}
