using System;
using Iisu.Data;
using Iisu.PInvoke.Interop;



namespace Iisu.PInvoke
{
    //===============================
    //|| CLASSE ImageImpl          ||
    //||    Classe permettant de  ||
    //||    manipuler une image   ||
    //||    basee sur notre lib   ||
    //||    Skia                  ||
    //===============================
    internal class ImageImpl : IImageData, System.IDisposable
    {
        //! \~ french Pointeur Natif sur l'image
        //! \~ english Native Pointer on an image
        private System.IntPtr _imagePtr;

        /// <summary>
        /// This is a cached copy of the native image infos. It is refreshed only by the
        /// constructor, the NativeImagePtr setter, Resize and CopyFrom.
        /// </summary>
        private ImgInfoImpl _infos;
        /// <summary>
        /// Property in charge of retrieving the native pointer or change it
        /// </summary>
        public System.IntPtr NativeImagePtr
        {
            get { return _imagePtr; }
            set { _imagePtr = value;
                  // The infos are re-read so the cache matches the new pointer. Ownership is
                  // unchanged, and the previous native image is not destroyed here.
                  SkImageFunctions.SkImage_getImageInfos(_imagePtr, ref _infos);
            }
        }

        //! \~ french booleen permettant de savoir si l'objet a ete detruit
        //! \~ english boolean telling if the object has been destroyed
        private bool _disposed;

        /// <summary>
        /// Only when this is true does Dispose destroy the native image. A wrapper around a
        /// borrowed pointer must pass false.
        /// </summary>
        readonly bool _owned;
        //! \~ french
        /// <summary>
        /// Constructeur d'image par défaut hérité de IDisposable
        /// gère aussi le pointeur d'un objet image en natif
        /// </summary>
        //! \~ english
        /// <summary>
        /// Default Image constructor inherits from IDisposable
        /// and also manages the image native object pointer
        /// </summary>
        public ImageImpl(System.IntPtr image, bool owned)
        {
            _owned = owned;
            _imagePtr = image;
            SkImageFunctions.SkImage_getImageInfos(_imagePtr, ref _infos);
        }
        //! \~ french
        /// <summary>
        /// Constructeur par défaut de l'image (crée une image vide) 
        /// </summary>
        //! \~ english
        /// <summary>
        /// Image Default constructor in charge of creating an empty image 
        /// </summary>
        public ImageImpl() : this(SkImageFunctions.iisu_createImage(), true) { }

        #region IImageData implementation

        public void Resize(IImageInfos infos, bool forceReallocation)
        {
            ImgInfoImpl tmp = new ImgInfoImpl(infos.Width, infos.Height, infos.NumberOfChannels, infos.DepthType, infos.PixelType);
            // tmp goes by ref, so _infos takes whatever tmp holds after the native call returns.
            SkImageFunctions.SkImage_resize(_imagePtr, ref tmp, forceReallocation);
            _infos = tmp;
        }
        /// <summary>
        /// Property in charge of retrieving the image informations
        /// </summary>
        public IImageInfos ImageInfos
        {
            // ImgInfoImpl is a struct, so this returns a boxed copy. Setting properties on the
            // result never changes this image's cached _infos.
            get { return _infos; }
        }

        /// <summary>
        ///  Property in charge of the raw (const byte*) pointer redirecting to Skia's SkPMColor* bytes array
        /// </summary>
        public System.IntPtr Raw
        {
            get {
                    // The pointer is fetched from the native image on every access instead of
                    // being cached.
                    return SkImageFunctions.SkImage_getRAW(_imagePtr);
                }
        }
        //! \~ french
        /// <summary>
        /// Implementation de la libération de mémoire de l'image en surchargeant
        /// la methode Dispose() d'IDisposable 
        /// ATTENTION si l'objet est déjà "disposed" on ne fait rien
        /// </summary>
        //! \~ english
        /// <summary>
        /// Overriding Dispose() method in charge of
        /// Image deallocating process
        /// Warning if the object is already disposed we do nothing here
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set before the native release so that a later call, including the
                // one from the finalizer, does nothing.
                _disposed = true; 
                // A zero pointer or a non-owned image is left alone.
                if (_imagePtr != System.IntPtr.Zero && _owned)
                {
                    // destruction de l'objet natif image 
                    // lie a l'image courante
                    // destroy the native image object
                    // linked to the current image 
                    SkImageFunctions.iisu_destroyImage(_imagePtr);
                }
                // Disposal is done, the object will not be finalized by the GC
                System.GC.SuppressFinalize(this);
            }
        }
        //! \~ french
        /// <summary>
        /// Clone l'objet image en allouant une nouvelle mémoire, les
        /// pixels sont copiés.
        /// N'utilise pas le constructeur car construire un objet
        /// pour lui réallouer de la mémoire est couteux inutilement.
        /// </summary>
        /// <returns>new IImageData</returns>
        //! \~ english
        /// <summary>
        /// Copies the source image into an image (this) with new data, with new allocated memory
        /// Does not use constructor as constructing an image then allocating memory is useless
        /// </summary>
        public IImageData Clone()
        {
            // The copy gets its own native image, which the returned wrapper owns and releases on
            // Dispose.
            System.IntPtr ptr = SkImageFunctions.iisu_createImage();
            SkImageFunctions.SkImage_copyImage(_imagePtr, ptr);
            return new ImageImpl(ptr, true);
        }
        /// <summary>
        /// Copie les donnees d'une image (pas le pointeur)
        /// comme par exemple un clone dans l'objet courant
        /// </summary>
        /// <param name="image">source image</param>
        public void CopyFrom(IImageData image)
        {
            var tmp = image as ImageImpl;
            // Sources of any other IImageData type are ignored without copying or raising an
            // error.
            if (tmp == null)
            {
                return;
            }
            SkImageFunctions.SkImage_copyImage(tmp._imagePtr, _imagePtr);
            SkImageFunctions.SkImage_getImageInfos(_imagePtr, ref _infos);
           

        }

        #endregion
        ~ImageImpl()
        {
            // This runs only if Dispose was never called, because Dispose suppresses finalization.
            Dispose();
        }

        /// <summary>
        /// BytesRaw is Height * Width * NumberOfChannels * BytesDepth in uint arithmetic. For
        /// example, 640x480 with 3 channels at a 1-byte depth gives 3 bytes per pixel, 1920 bytes
        /// per row and 921600 bytes in all. In the default unchecked context an oversized product
        /// wraps instead of throwing.
        /// </summary>
        public struct ImgInfoImpl : IImageInfos
        {
            private uint _width;
            private uint _height;
            private uint _channelsNb;
            private ImageDepthType _depth;
            private PixelType _pixelType;

            /// <summary>
            /// Both tables are indexed by (int)_depth, so they must keep the order and count of the
            /// ImageDepthType values. A value past the last entry throws IndexOutOfRangeException.
            /// Each BYTES_DEPTH entry must stay consistent with the BITS_DEPTH entry at the same
            /// index.
            /// </summary>
            static uint[] BITS_DEPTH = new uint[] { 1, 8, 8, 16, 16, 32, 32, uint.MaxValue };
            static uint[] BYTES_DEPTH = new uint[] { 1, 1, 1, 2, 2, 4, 4, uint.MaxValue };

            //! \~ french
            /// <summary>
            /// Constructeur de la structure de données de l'image.
            /// </summary>
            //! \~ english
            /// <summary>
            /// Image Data structure constructor.
            /// </summary>
            public ImgInfoImpl(uint width, uint height, uint channelsNb, ImageDepthType depth, PixelType pixelType)
            {
                _width = width;
                _height = height;
                _channelsNb = channelsNb;
                _depth = depth;
                _pixelType = pixelType;
            }

            public PixelType PixelType { get { return _pixelType; } set { _pixelType = value; } }

            //! \~ french Largeur de l'image, en Pixels
            //! \~ english Image's width, in pixels
            public uint Width { get { return _width;} set { _width = value; } }

            //! \~ french Hauteur de l'image, en Pixels
            //! \~ english Image's Height, in pixels
            public uint Height { get { return _height; } set { _height = value; } }

            //! \~ french Nombre de chanel (Couleur et Transparence)
            //! \~ english Number of chanels (Color and Alpha)
            public uint NumberOfChannels { get { return _channelsNb; } set { _channelsNb = value; } }

            //! \~ french Definition de la profondeur de l'image
            //! Type de definition utilisee pour chacun des pixels de l'image
            //! \~ english Image Depth definition
            //! Definition type for each pixel in the image.
            public ImageDepthType DepthType { get { return _depth; } set { _depth = value; } }

            //! \~ french Nombre de bits par canal Couleur + 1 (alpha optionnel)
            //! \~ english Number of bits per chanel Color + 1 (alpha optional)
            public uint BitsDepth { get { return BITS_DEPTH[(int)_depth]; } }

            //! \~ french Nombre d'octets par canal Couleur + 1 (alpha optionnel)
            //! \~ english Number of bytes per chanel Color + 1 (alpha optional)
            public uint BytesDepth { get { return BYTES_DEPTH[(int)_depth]; } }

            //! \~ french Indique le nombre d'octets pour encoder le pixel (Octets Couleur + alpha optionnel)
            //! \~ english Gives the number of bytes per pixels (Color bytes + alpha optional)
            public uint BytesPerPixel {get{return NumberOfChannels * BytesDepth;}}

            //! \~ french Largeur de l'image en nombre d'octets
            //! IE nombre d'octets par pixel mutlple par la largeur de l'image
            //! \~ english Image width in bytes
            //! ie. Number of bytes per pixels multiple 'by the image's width
            public uint BytesWidth { get { return Width * BytesPerPixel; } }

            //! \~ french Nombre d'octets de l'image brute (en sortie) 
            //! \~ english Raw data output image's size in bytes
            public uint BytesRaw { get { return Height * BytesWidth; } }

            //! \~ french Indique si l'image contient des pixels sur des floats (vrai) ou sur des uint (faux)
            //! \~ english Indicates that the image contains floating point value on pixels (true) or uints (false)
            public bool IsFloating { get { return _depth == ImageDepthType.ImageDepth32F; } }
        }

      
    }
}
