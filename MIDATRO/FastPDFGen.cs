/*
 * Wraps a native PDF generator, created once per instance from a path, and forwards document,
 * page, field, encryption and drawing calls to it. start and startPage first build a FileInfo from
 * the path, so path errors surface as ArgumentException. For images there are two routes. A file
 * whose bytes 6–9 match a fixed four-byte signature is handed to native code by path. Other files
 * and in-memory bitmaps become byte buffers, either GDI+ JPEG output or packed RGB pixels, which
 * are pinned while the native call reads them. Booleans become 1 or 0 before they reach native
 * code.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace MIDATRO {
    /// <summary>
    /// Every public method delegates to w and the class keeps no other state, so any rules on call
    /// order are those of the native generator.
    /// </summary>
    public class FastPDFGen {
        /// <summary>
        /// Public, so callers can reach the native wrapper directly and skip the path checks and
        /// conversions below.
        /// </summary>
        public WFastPDFGen w;
        public FastPDFGen(String filepath) {
            w = new WFastPDFGen(filepath);
        }
        public void endPage() {
            w.endPage();
        }
        public void start(String filename) {
            // Any exception from building a FileInfo for the path is rethrown as an
            // ArgumentException that names the path, and w.start is then not called.
            try {
                new FileInfo(filename);
            } catch (Exception) {
                throw new System.ArgumentException("File Read Error(" + filename + ")");
            }
            w.start(filename);
        }
        public void finish() {
            w.finish();
        }
        public void setPageFieldScriptValue(String fieldName, String value) {
            w.setPageFieldScriptValue(fieldName, value);
        }
        public void setPageFieldData(String fieldName, String data) {
            w.setPageFieldData(fieldName, data);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style) {
            // In this shortest form the trailing arguments go as an empty font_name, font_size 0,
            // border -1f and 0f for the rest. The longer overloads send 0f for border when it is
            // omitted.
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, "", 0, -1f, 0f, 0f, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, 0, 0f, 0f, 0f, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, font_size, 0f, 0f, 0f, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, font_size, border, 0f, 0f, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, font_size, border, padding, 0f, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding, float leading) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, font_size, border, padding, leading, 0f);
        }
        public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding, float leading, float rotate) {
            w.setPageFieldDataWithAttribute(fieldName, data, align, valign, font_style, font_name, font_size, border, padding, leading, rotate);
        }
        public void setPageFieldInvisible(String fieldName) {
            w.setPageFieldInvisible(fieldName);
        }
        public void startPage(string filename) {
            // Same path check as start, done before the native page is opened.
            try {
                new FileInfo(filename);
            } catch (Exception) {
                throw new System.ArgumentException("File Read Error(" + filename + ")");
            }
            w.startPage(filename);
        }
        public void setCryptMode(String userPassword, String ownerPassword, bool print, bool modify, bool copy, bool annotate) {
            // The native call takes its flags as ints, so each bool maps to 1 for true and 0 for
            // false; for example (true, false, true, false) becomes 1, 0, 1, 0.
            int print_i, modify_i, copy_i, annotate_i;
            if (print) print_i = 1; else print_i = 0;
            if (modify) modify_i = 1; else modify_i = 0;
            if (copy) copy_i = 1; else copy_i = 0;
            if (annotate) annotate_i = 1; else annotate_i = 0;
            w.setCryptMode(userPassword, ownerPassword, print_i, modify_i, copy_i, annotate_i);
        }
        public void setYenSign(bool yenSign) {
            int yenSign_i;
            if (yenSign) yenSign_i = 1; else yenSign_i = 0;
            w.setYenSign(yenSign_i);
        }
        public void compressField() {
            w.compressField();
        }
        public unsafe void setPageImageData(String imageFile, float xpos, float ypos, float mag) {
            // The buffer starts zeroed, so a file shorter than ten bytes leaves bytes 6–9 at zero.
            // It then fails the signature test and goes the Bitmap route.
            byte[] buf = new byte[16];
            FileStream myFile = new FileStream(imageFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            myFile.Read(buf, 0, 16);
            myFile.Close();
            // On a match the native side reads the file itself by path, and no bitmap is decoded
            // here.
            if (buf[6] == 0x4A && buf[7] == 0x46 && buf[8] == 0x49 && buf[9] == 0x46) {
                w.setPageImageData(imageFile, xpos, ypos, mag);
                return;
            }

            Bitmap myBitmap;
            // Any GDI+ load failure becomes an ArgumentException that names the file.
            try {
                myBitmap = new Bitmap(imageFile);
            } catch (Exception) {
                throw new System.ArgumentException("Imagefile Read Error(" + imageFile + ")");
            }

            // The bitmap loaded here is disposed once sent, which frees its handle and the file.
            using (myBitmap) {
                byte[] buffer = stream_image_raw(myBitmap);
                // Pinning stops the GC from moving the array while native code reads it through the
                // pointer, which is valid only inside this block. Flag 0 goes with raw RGB bytes, and
                // width and height tell the native side how to read the buffer.
                fixed (byte* p = buffer) {
                    w.setPageImageData_net((sbyte*)p, buffer.Length, xpos, ypos, mag, 0, myBitmap.Width, myBitmap.Height);
                }
            }
        }
        public unsafe void setPageImageData(Bitmap myBitmap, float xpos, float ypos, float mag) {
            byte[] buffer;
            // The choice rests on the bitmap's source format, not on a file name. A bitmap loaded
            // from JPEG is re-encoded and sent with flag 1; any other format is sent as raw RGB
            // with flag 0.
            if (myBitmap.RawFormat.Equals(ImageFormat.Jpeg)) {
                buffer = stream_image_jpeg(myBitmap);
                fixed (byte* p = buffer) {
                    w.setPageImageData_net((sbyte*)p, buffer.Length, xpos, ypos, mag, 1, myBitmap.Width, myBitmap.Height);
                }
            } else {
                buffer = stream_image_raw(myBitmap);
                fixed (byte* p = buffer) {
                    w.setPageImageData_net((sbyte*)p, buffer.Length, xpos, ypos, mag, 0, myBitmap.Width, myBitmap.Height);
                }
            }
        }
        public void setPageFieldImageData(String fieldName, String imageFile, float mag, int align, int valign) {
            // Forwards with mask_mode 0.
            setPageFieldImageData(fieldName, imageFile, mag, align, valign, 0);
        }
        public unsafe void setPageFieldImageData(String fieldName, String imageFile, float mag, int align, int valign, int mask_mode) {
            byte[] buf = new byte[16];
            FileStream myFile = new FileStream(imageFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            myFile.Read(buf, 0, 16);
            myFile.Close();
            // Same header test as setPageImageData. On a match the path, alignment and mask_mode
            // go straight to the native side.
            if (buf[6] == 0x4A && buf[7] == 0x46 && buf[8] == 0x49 && buf[9] == 0x46) {
                w.setPageFieldImageData(fieldName, imageFile, mag, align, valign, mask_mode);
                return;
            }

            Bitmap myBitmap;
            try {
                myBitmap = new Bitmap(imageFile);
            } catch (Exception) {
                throw new System.ArgumentException("Imagefile Read Error(" + imageFile + ")");
            }

            using (myBitmap) {
                byte[] buffer = stream_image_raw(myBitmap);
                fixed (byte* p = buffer) {
                    w.setPageFieldImageData_net(fieldName, (sbyte*)p, buffer.Length, mag, 0, myBitmap.Width, myBitmap.Height, align, valign, mask_mode);
                }
            }
        }
        public void setPageFieldImageData(String fieldName, Bitmap myBitmap, float mag, int align, int valign) {
            setPageFieldImageData(fieldName, myBitmap, mag, align, valign, 0);
        }
        public unsafe void setPageFieldImageData(String fieldName, Bitmap myBitmap, float mag, int align, int valign, int mask_mode) {
            byte[] buffer;
            if (myBitmap.RawFormat.Equals(ImageFormat.Jpeg)) {
                buffer = stream_image_jpeg(myBitmap);
                fixed (byte* p = buffer) {
                    w.setPageFieldImageData_net(fieldName, (sbyte*)p, buffer.Length, mag, 1, myBitmap.Width, myBitmap.Height, align, valign, mask_mode);
                    // Returning inside the fixed block ends the method after the JPEG send, so the
                    // raw branch below runs only for bitmaps that are not JPEG.
                    return;
                }
            }
            buffer = stream_image_raw(myBitmap);
            fixed (byte* p = buffer) {
                w.setPageFieldImageData_net(fieldName, (sbyte*)p, buffer.Length, mag, 0, myBitmap.Width, myBitmap.Height, align, valign, mask_mode);
            }
        }

        /// <summary>
        /// Re-encodes the bitmap through GDI+ at quality 100 and 24-bit color depth and returns the
        /// whole encoded stream as a byte array.
        /// </summary>
        private byte[] stream_image_jpeg(Bitmap myBitmap) {
            EncoderParameters myEncoderParameters = new EncoderParameters(2);
            EncoderParameter myEncoderParameter1 = new EncoderParameter(Encoder.Quality, 100L);
            EncoderParameter myEncoderParameter2 = new EncoderParameter(Encoder.ColorDepth, 24L);
            myEncoderParameters.Param[0] = myEncoderParameter1;
            myEncoderParameters.Param[1] = myEncoderParameter2;

            ImageCodecInfo myImageCodecInfo = null;
            ImageCodecInfo[] myEncoder;
            myEncoder = ImageCodecInfo.GetImageEncoders();
            // The loop does not stop at the first match, so if several encoders report image/jpeg,
            // the last one listed is used.
            foreach (ImageCodecInfo current in myEncoder) {
                if (current.MimeType == "image/jpeg") {
                    myImageCodecInfo = current;
                }
            }
            MemoryStream ms = new MemoryStream();
            myBitmap.Save(ms, myImageCodecInfo, myEncoderParameters);
            return ms.ToArray();
        }
        /// <summary>
        /// Packs pixels row by row, top to bottom and left to right, three bytes per pixel in red,
        /// green, blue order, with alpha dropped. A 2×1 bitmap gives 6 bytes.
        /// </summary>
        private byte[] stream_image_raw(Bitmap myBitmap) {
            byte[] buffer = new byte[myBitmap.Height * myBitmap.Width * 3];
            int buf_index = 0;
            for (int p_y = 0; p_y < myBitmap.Height; p_y++) {
                for (int p_x = 0; p_x < myBitmap.Width; p_x++) {
                    // GetPixel runs once per pixel, so the cost grows with width times height.
                    Color color = myBitmap.GetPixel(p_x, p_y);
                    int argb = color.ToArgb();
                    // ToArgb packs A, R, G, B from the high byte to the low one. For 0xFF112233
                    // the three writes give 0x11, 0x22 and 0x33.
                    buffer[buf_index] = (byte)((argb >> 16) & 0xff);
                    buffer[buf_index + 1] = (byte)((argb >> 8) & 0xff);
                    buffer[buf_index + 2] = (byte)(argb & 0xff);
                    buf_index = buf_index + 3;
                }
            }
            return buffer;
        }

        public void makeArrayPageField(String fieldName, int numberOfElement, float gapPt) {
            w.makeArrayPageField(fieldName, numberOfElement, gapPt);
        }

        /// <summary>
        /// Arguments reach the native call unchanged. The four dash values are ints, while the
        /// coordinates and width are floats.
        /// </summary>
        public void drawLine(float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4) {
            w.drawLine(x1, y1, x2, y2, width, dash1, dash2, dash3, dash4);
        }

        /// <summary>
        /// Same argument layout as drawLine.
        /// </summary>
        public void drawBox(float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4) {
            w.drawBox(x1, y1, x2, y2, width, dash1, dash2, dash3, dash4);
        }
    }
}
