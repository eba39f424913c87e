using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace WorkBook
{
    /// <summary>
    /// This class supports saving a jpeg/png with a given quality, cropping and scaling an image to a given size
    /// and changing the opacity of an image.
    /// </summary>
    public static class ImageManipulation
    {
        /// <summary>
        /// Save an image as an jpeg image with the given quality 
        /// </summary>
        /// <param name="path">Path to which the image would be saved.</param>
        /// <param name="img">The image to save.</param>
        /// <param name="quality">An integer from 0 to 100, with 100 being the highest quality.</param>
        public static void SaveJpeg(string path, Bitmap img, long quality)
        {
            //set quality
            using (EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
            {
                // GetEncoderInfo returns null when no installed encoder has this MIME type. In
                // that case nothing is written and no exception is raised.
                ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");
                if (jpegCodec == null)
                    return;

                using (EncoderParameters encoderParams = new EncoderParameters(1))
                {
                    // Only the quality setting is passed, so every other encoder setting keeps the
                    // codec default.
                    encoderParams.Param[0] = qualityParam;
                    img.Save(path, jpegCodec, encoderParams);
                }
                
            }
        }

        /// <summary>
        /// Save an image as an png image with the given quality 
        /// </summary>
        /// <param name="path">Path to which the image would be saved.</param>
        /// <param name="img">The image to save.</param>
        /// <param name="quality">An integer from 0 to 100, with 100 being the highest quality.</param>
        public static void SavePng(string path, Bitmap img, long quality)
        {
            //set quality
            using (EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
            {
                // As in SaveJpeg, a missing encoder means the method returns without writing
                // anything.
                ImageCodecInfo pngCodec = GetEncoderInfo("image/png");
                if (pngCodec == null)
                    return;

                using (EncoderParameters encoderParams = new EncoderParameters(1))
                {
                    encoderParams.Param[0] = qualityParam;
                    img.Save(path, pngCodec, encoderParams);
                }

            }
        }

        /// <summary>
        /// Stream variant of SavePng. It writes at the stream's current position and leaves the
        /// stream open for the caller.
        /// </summary>
        public static void SavePng(System.IO.Stream stream, Bitmap img, long quality)
        {
            //set quality
            using (EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
            {
                ImageCodecInfo pngCodec = GetEncoderInfo("image/png");
                if (pngCodec == null)
                    return;

                using (EncoderParameters encoderParams = new EncoderParameters(1))
                {
                    encoderParams.Param[0] = qualityParam;
                    img.Save(stream, pngCodec, encoderParams);
                }

            }
        }



        /// <summary>
        /// Returns the image codec with the given mime type
        /// </summary>
        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            // The MIME type must match exactly. The comparison is case-sensitive and has no
            // wildcard.
            return null;
        }

        /// <summary>
        /// The image is copied into a new Bitmap so that Clone works whatever the source Image type
        /// is. cropArea must lie inside the image, otherwise Clone throws.
        /// </summary>
        public static Image cropImage(Image img, Rectangle cropArea)
        {
            using (var src = new Bitmap(img))
            {
                // The clone is its own bitmap, so it stays valid after src is disposed. The caller
                // owns it.
                return src.Clone(cropArea, src.PixelFormat);
            }
            
        }

        /// <summary>
        /// Scales the image to fit inside size, keeping its aspect ratio. For example, 800x600 into
        /// 400x400 gives ratios of 0.5 and 0.667; the smaller one wins, so the result is 400x300.
        /// </summary>
        public static Image ResizeImage(Image imgToResize, Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;

            // Casting to int truncates. A result of 0 in either direction makes the Bitmap
            // constructor throw.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            using (Bitmap b = new Bitmap(destWidth, destHeight))
            {
                
                Graphics g = Graphics.FromImage(b);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
                g.Dispose();

                // The image is cloned before the using block disposes b, so the caller gets a live
                // image it must dispose.
                return (Image)b.Clone();
            }
            
        }

        /// <summary>
        /// Matrix33 scales the alpha channel. A value of 1 keeps the opacity, 0.5 halves it and 0
        /// makes the image fully transparent.
        /// </summary>
        public static Image SetImgOpacity(Image imgPic, float imgOpac)
        {
            Bitmap bmpPic = new Bitmap(imgPic.Width, imgPic.Height);
            Graphics gfxPic = Graphics.FromImage(bmpPic);
            ColorMatrix cmxPic = new ColorMatrix();
            cmxPic.Matrix33 = imgOpac;
            using (ImageAttributes iaPic = new ImageAttributes())
            {
                iaPic.SetColorMatrix(cmxPic, ColorMatrixFlag.Default,ColorAdjustType.Bitmap);
                gfxPic.DrawImage(imgPic, new Rectangle(0, 0, bmpPic.Width, bmpPic.Height), 0, 0, imgPic.Width, imgPic.Height, GraphicsUnit.Pixel, iaPic);
            }
            gfxPic.Dispose();
            // The caller owns the returned bitmap and must dispose it.
            return bmpPic;
        }
    }
}
