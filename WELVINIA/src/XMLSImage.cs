/*
 * Loads images from disk with System.Drawing, changes them and writes the result through Save,
 * which picks the output format from the target file's extension and applies a JPEG quality
 * setting. The changes are a resize by percent, thumbnail modes, an image or text watermark, and a
 * format change. Each public operation opens its source with Image.FromFile, draws onto a new
 * Bitmap through a Graphics and disposes everything in using blocks. The static helpers catch
 * failures and return false, while the instance watermark and thumbnail methods let exceptions
 * propagate. Watermark placement is shared through GetPosition.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace WELVINIA
{
    /// <summary>
    /// 图像处理：尺寸、格式转换、缩放、水印、缩略图(System.Drawing)
    /// </summary>
    public class XMLSImage
    {
        #region 保存
        //按扩展名取格式
        static ImageFormat GetFormat(string fileName)
        {
            // Matching is case-insensitive through ToLower, so "A.PNG" maps to PNG. Any unlisted
            // extension, including ".jpg", ".jpeg" or none at all, falls through to JPEG.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Jpeg;
            }
        }

        /// <summary>
        /// 按文件扩展名保存，JPEG 用 quality(1-100，0 以下为默认质量)
        /// </summary>
        public static void Save(Image image, string fileName, long quality)
        {
            ImageFormat format = GetFormat(fileName);
            // Quality only applies to JPEG. For other formats, or a quality of zero or below, the
            // encoder's defaults are used. Values above 100 are clamped, so 150 becomes 100.
            if (format.Equals(ImageFormat.Jpeg) && quality > 0)
            {
                ImageCodecInfo codec = null;
                // Scans the installed encoders for JPEG; with no break, the last matching encoder
                // is kept.
                foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
                {
                    if (info.FormatID == ImageFormat.Jpeg.Guid)
                    {
                        codec = info;
                    }
                }
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Math.Min(quality, 100L));
                image.Save(fileName, codec, parameters);
            }
            else
            {
                image.Save(fileName, format);
            }
        }
        #endregion

        #region 静态函数
        /// <summary>
        /// 图片大小，不是图片返回 false
        /// </summary>
        public static bool GetImageSize(string fileName, ref int width, ref int height)
        {
            // Any failure, such as a missing file or bytes GDI+ cannot decode, returns false and
            // leaves width and height unchanged. The image is disposed right after its size is
            // read, so the file is not held open.
            try
            {
                using (Image image = Image.FromFile(fileName))
                {
                    width = image.Width;
                    height = image.Height;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 转换格式(按目标文件扩展名)
        /// </summary>
        public static bool ConvertType(string fileName, string newFileName, int quality)
        {
            // Decodes the source and re-encodes it through Save, so the target extension alone
            // decides the format; the int quality is widened to long.
            try
            {
                using (Image image = Image.FromFile(fileName))
                {
                    Save(image, newFileName, quality);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 按百分比缩放
        /// </summary>
        public static bool ReduceImage(string fileName, string newFileName, int percent, int quality)
        {
            try
            {
                // Each side is scaled by an integer percent and clamped to at least 1 pixel. At
                // 50, an 801x600 image gives 400x300; at 0 it gives 1x1. The source stays open in
                // the same using chain until the reduced copy is saved.
                using (Image image = Image.FromFile(fileName))
                using (Bitmap bmp = Resize(image, Math.Max(1, image.Width * percent / 100), Math.Max(1, image.Height * percent / 100)))
                {
                    Save(bmp, newFileName, quality);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Draws the whole image stretched into a new width-by-height bitmap; the caller owns the
        /// result and must dispose it.
        /// </summary>
        static Bitmap Resize(Image image, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            return bmp;
        }
        #endregion

        #region 水印
        //水印位置
        static Point GetPosition(Size image, Size mark, ImagePosition position)
        {
            // Random draws an integer from zero up to and including the value of Center. That
            // integer is then handled like an explicitly chosen position.
            if (position == ImagePosition.Random)
            {
                position = (ImagePosition)new Random(XMLSHelper.GetRandomSeed()).Next((int)ImagePosition.Center + 1);
            }
            // Positions keep a 10-pixel margin and are clamped to 0 when the mark is larger than
            // the image. For an 800x600 image and a 100x50 mark: right is 690, bottom 540 and
            // middle 350, and Center gives (350, 275).
            int right = Math.Max(0, image.Width - mark.Width - 10);
            int bottom = Math.Max(0, image.Height - mark.Height - 10);
            int middle = Math.Max(0, (image.Width - mark.Width) / 2);
            switch (position)
            {
                case ImagePosition.LeftTop: return new Point(10, 10);
                case ImagePosition.LeftBottom: return new Point(10, bottom);
                case ImagePosition.RightTop: return new Point(right, 10);
                case ImagePosition.TopMiddle: return new Point(middle, 10);
                case ImagePosition.BottomMiddle: return new Point(middle, bottom);
                case ImagePosition.Center: return new Point(middle, Math.Max(0, (image.Height - mark.Height) / 2));
                // Any other value, the bottom-right choice included, lands in the bottom-right
                // corner.
                default: return new Point(right, bottom);
            }
        }

        //复制为可绘图的位图
        static Bitmap Open(string fileName)
        {
            // Copies the decoded image into a fresh Bitmap of the same size. Graphics.FromImage
            // accepts this copy even when the file uses an indexed pixel format. The source file
            // is also released when this using block ends, so the output may overwrite the input
            // path.
            using (Image image = Image.FromFile(fileName))
            {
                Bitmap bmp = new Bitmap(image.Width, image.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                return bmp;
            }
        }

        /// <summary>
        /// 图片水印：transparency 为水印的不透明度(0-1)
        /// </summary>
        public bool DrawImage(string fileName, string newFileName, string markFile, float transparency, ImagePosition position, long quality)
        {
            using (Bitmap bmp = Open(fileName))
            using (Image mark = Image.FromFile(markFile))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Starting from the identity matrix, Matrix33 scales each pixel's alpha.
                // Transparency 0.5 draws the mark at half its own opacity, and 1 leaves it
                // unchanged.
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix33 = transparency;
                ImageAttributes attributes = new ImageAttributes();
                attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                Point p = GetPosition(bmp.Size, mark.Size, position);
                // The mark is drawn at its natural size; only its position comes from GetPosition.
                g.DrawImage(mark, new Rectangle(p.X, p.Y, mark.Width, mark.Height), 0, 0, mark.Width, mark.Height, GraphicsUnit.Pixel, attributes);
                Save(bmp, newFileName, quality);
            }
            return true;
        }

        /// <summary>
        /// 文字水印：transparency 为文字的不透明度(0-1)
        /// </summary>
        public bool DrawWords(string fileName, string newFileName, string words, float transparency, ImagePosition position, long quality)
        {
            // Font height in pixels is one thirtieth of the image width, with a minimum of 8, so a
            // 600-pixel-wide image gets 20-pixel text.
            using (Bitmap bmp = Open(fileName))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, bmp.Width / 30), GraphicsUnit.Pixel))
            {
                // ToSize rounds the measured text box down to whole pixels, and the box is then
                // placed the same way as an image mark.
                SizeF size = g.MeasureString(words, font);
                Point p = GetPosition(bmp.Size, size.ToSize(), position);
                // Transparency is clamped to 0..1 before scaling to 0..255, so 0.5 gives 127 after
                // truncation and 2 gives 255.
                int alpha = (int)(Math.Max(0f, Math.Min(1f, transparency)) * 255);
                using (Brush shadow = new SolidBrush(Color.FromArgb(alpha, Color.Black)))
                using (Brush brush = new SolidBrush(Color.FromArgb(alpha, Color.White)))
                {
                    // A black copy offset by one pixel is drawn first, so the white text on top
                    // stays readable on light backgrounds.
                    g.DrawString(words, font, shadow, p.X + 1, p.Y + 1);
                    g.DrawString(words, font, brush, p.X, p.Y);
                }
                Save(bmp, newFileName, quality);
            }
            return true;
        }
        #endregion

        #region 缩略图
        /// <summary>
        /// 缩略图：W 定宽、H 定高(另一边等比)，HW 拉伸到宽高，Cut 等比裁切到宽高，Auto 等比放入宽高之内，
        /// Fill 等比放入宽高之内并以白色补满，Percent 宽高为百分比
        /// </summary>
        public void Thumbnail(string fileName, string newFileName, int width, int height, ImageMode mode, long quality)
        {
            // w and h start as the requested size and end as the output bitmap's size. src is the
            // part of the source to draw and dest is where it lands. Modes not matched below keep
            // the full source and stretch it to width by height.
            using (Image image = Image.FromFile(fileName))
            {
                int w = width, h = height;
                Rectangle src = new Rectangle(0, 0, image.Width, image.Height);
                Rectangle dest;
                switch (mode)
                {
                    // Fixed width: a 1000x500 image at width 200 gets height 100.
                    case ImageMode.Width:
                        h = Math.Max(1, image.Height * width / image.Width);
                        break;
                    case ImageMode.Height:
                        w = Math.Max(1, image.Width * height / image.Height);
                        break;
                    case ImageMode.Cut:
                        // Cut crops the source around its centre to the target aspect ratio. For
                        // 1000x500 into 200x200 the source is wider, so src becomes 500 wide
                        // starting at X 250 and is scaled to fill 200x200.
                        if ((double)image.Width / image.Height > (double)width / height)
                        {
                            src.Width = image.Height * width / height;
                            src.X = (image.Width - src.Width) / 2;
                        }
                        else
                        {
                            src.Height = image.Width * height / width;
                            src.Y = (image.Height - src.Height) / 2;
                        }
                        break;
                    case ImageMode.Max:
                    case ImageMode.Fill:
                        // Max and Fill fit inside the box while keeping the aspect ratio: 1000x500
                        // into 200x200 keeps width 200 and shrinks height to 100.
                        if ((double)image.Width / image.Height > (double)width / height)
                        {
                            h = Math.Max(1, image.Height * width / image.Width);
                        }
                        else
                        {
                            w = Math.Max(1, image.Width * height / image.Height);
                        }
                        break;
                    case ImageMode.Percent:
                        // In this mode width and height are percentages: 50 and 50 on a 1000x500
                        // image give 500x250.
                        w = Math.Max(1, image.Width * width / 100);
                        h = Math.Max(1, image.Height * height / 100);
                        break;
                }
                dest = new Rectangle(0, 0, w, h);
                // Fill centres the fitted image on a canvas of the full requested size. In the
                // example above, dest becomes (0, 50, 200, 100) on a 200x200 bitmap.
                if (mode == ImageMode.Fill)
                {
                    dest = new Rectangle((width - w) / 2, (height - h) / 2, w, h);
                    w = width;
                    h = height;
                }

                using (Bitmap bmp = new Bitmap(w, h))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Clearing to white gives Fill its border colour and gives sources with
                    // transparency an opaque background.
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, dest, src, GraphicsUnit.Pixel);
                    Save(bmp, newFileName, quality);
                }
            }
        }
        #endregion
    }
}
