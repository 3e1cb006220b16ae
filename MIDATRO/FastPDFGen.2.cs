using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;


namespace MIDATRO
{
	/// <summary>
	/// PDF document output class
	/// </summary>
	public class FastPDFGen
	{

		/// <summary>
		/// Every public call is forwarded to this object. It is created in the constructor with the
		/// output directory, so it is never null after construction.
		/// </summary>
		public WFastPDFGen w;
	
		/// <param name="filepath">directory where the file will be created</param>
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FastPDFGen(String filepath)
		{
			w = new  WFastPDFGen(filepath);
		}		

		/// <summary>end the page</summary>
		public void endPage() 
		{ 
			w.endPage();
		}

		/// <summary>
		/// Begins PDF generation
		/// </summary>
		/// <param name="filename">Name of the file to produce</param>
		public void start(string filename) 
		{ 
			try{
				// Building a FileInfo only checks that the path string is well formed. It does not
				// check that the file exists. Any exception from it becomes an ArgumentException
				// carrying the file name.
				new FileInfo(filename); 
			}catch(Exception e){
				throw new System.ArgumentException("File Read Error(" + filename + ")");
			}

			w.start(filename);
		}

		/// <summary>
		/// Finishes the PDF generation
		/// </summary>
		public void finish() 
		{ 
			w.finish(); 
		}

		/// <summary>
		/// attach script value to a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="value">Script value</param>
		public void setPageFieldScriptValue(String fieldName, String value)
		{
			w.setPageFieldScriptValue(fieldName, value); 
		}

		/// <summary>
		/// Set data in a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data to put into the field</param>
		public void setPageFieldData(String fieldName, String data)
		{
			w.setPageFieldData(fieldName, data); 
		}

		/// <summary>
		/// Set data in a page field with field attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style) 
		{
			// This overload alone passes -1 for border; the other shorter overloads pass 0. Each
			// shorter overload fills the trailing settings with these literals and forwards to the
			// full overload.
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, "", 0, -1, 0, 0, 0);
		}

		/// <summary>
		/// Set data in a page field with font attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name) 
		{
			// Omitted font_size, border, padding, leading and rotate are all sent as 0.
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, 0, 0, 0, 0, 0);
		}

		/// <summary>
		/// Set data in a page field with font attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size) 
		{
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, font_size , 0, 0, 0, 0);
		}

		/// <summary>
		/// Set data in a page field with font and border attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border) 
		{
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, font_size , border, 0, 0, 0);
		}

		/// <summary>
		/// Set data in a page field with font and border attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding) 
		{
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, font_size , border, padding, 0, 0);
		}

		/// <summary>
		/// Set data in a page field with font and border attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding, float leading) 
		{
			setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, font_size , border, padding, leading, 0);
		}

		/// <summary>
		/// Set data in a page field with font and border attributes
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="data">Data</param>
		/// <param name="align">Alignment(0:left,1:center,2:right)</param>
		/// <param name="valign">Vertical alignment(0:top,1:center,2:bottom)</param>
		public void setPageFieldDataWithAttribute(String fieldName, String data, float align, float valign, int font_style, String font_name, int font_size, float border, float padding, float leading, float rotate) 
		{
			// All setPageFieldDataWithAttribute overloads end here, so this is the only call into
			// w for field text with attributes.
			w.setPageFieldDataWithAttribute( fieldName, data, align, valign, font_style, font_name, font_size , border, padding, leading, rotate);
		}

		/// <summary>
		/// Make a field invisible
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		public void setPageFieldInvisible(string fieldName)
		{
			w.setPageFieldInvisible(fieldName); 
		}

		/// <summary>
		/// Add a new page to the PDF document and attach a template page to the page just added 
		/// </summary>
		/// <param name="filename">Name of the template file</param>
		public void startPage(string filename ) 
		{ 
			try{
				// As in start, this checks only the path syntax, not that the template file
				// exists.
				new FileInfo(filename); 
			}catch(Exception e){
				throw new ArgumentException("File Read Error(" + filename + ")");
			}

			w.startPage(filename); 
		}

		/// <summary>
		/// set encryption mode
		/// </summary>
		/// <param name="userPassword"></param>
		/// <param name="ownerPassword"></param>
		public void setCryptMode(string userPassword, string ownerPassword, bool print, bool modify, bool copy, bool annotate) 
		{ 
			int int_print, int_modify, int_copy, int_annotate ;

			if (print==true)	
			{ 
				int_print = 1 ;
			}else{
				int_print = 0 ;
			}

			if (modify==true)	
			{ 
				int_modify = 1 ;
			}else{
				int_modify = 0 ;
			}

			if (copy==true)	
			{ 
				int_copy = 1 ;
			}else{
				int_copy = 0 ;
			}

			if (annotate==true)	
			{ 
				int_annotate = 1 ;
			}else{
				int_annotate = 0 ;
			}

			// The receiver takes the four permission switches as ints, 1 for true and 0 for false,
			// in the order print, modify, copy, annotate.
			w.setCryptMode( userPassword, ownerPassword, int_print, int_modify, int_copy, int_annotate ); 
		}

		/// <summary>
		/// 円記号処理
		/// </summary>
		/// <param name="yenSign">true:\でなく、円記号を利用する</param>
		public void setYenSign(bool yenSign) 
		{ 
			int int_yenSign ;

			if (yenSign==true)	
			{ 
				int_yenSign = 1 ;
			}else{
				int_yenSign = 0 ;
			}
			
			// true is sent as 1 and false as 0.
			w.setYenSign( int_yenSign );
		}


		/// <summary>
		/// 現在登録されている page_field を配列の合体します
		/// </summary>
		public void compressField() 
		{ 
			w.compressField();
		}

		/// <summary>
		/// Put an image(jpg,bmp,gif) in the current page
		/// </summary>
		/// <param name="imageFile">Name of the image</param>
		/// <param name="xpos">x coordinates</param>
		/// <param name="ypos">y coordinates</param>
		/// <param name="mag">height in 1/72 inch of the image</param>
		public void setPageImageData(String imageFile, float xpos, float ypos, float mag)
		{

			// イメージファイルの先頭16バイトを取得する
			byte[] header = new byte [16] ;
                	// The file is opened here before any existence check, so a missing or
                	// unreadable path raises the FileStream exception, not the ArgumentException
                	// thrown further down.
                	FileStream srcFile = new FileStream(imageFile, FileMode.Open,FileAccess.Read,FileShare.Read);
                	// A single Read may return fewer than 16 bytes and the return value is
                	// ignored, so for a file shorter than 10 bytes the JFIF test reads zeros and
                	// the file goes to the Bitmap path.
                	srcFile.Read(header, 0, 16) ;
                	srcFile.Close();

                	// Bytes 6..9 are the ASCII codes for "JFIF", where a JFIF APP0 marker puts its
                	// identifier. Only such files go to the JPEG path; a JPEG without that marker
                	// (for example one starting with an Exif APP1 segment) takes the Bitmap path
                	// and is sent as raw pixels.
                	if(header[6] == 74 && header[7] == 70 && header[8] == 73 && header[9] == 70) {
                   		//JFIFがあったら JPEG

				// イメージファイルがJPEG
				w.setPageImageData(imageFile, xpos, ypos, mag);

			}else{
				// その他：Bitmap(PNG/BMP/GIF/ICO...) で開く

				Bitmap no;
		

				try
				{
					// Any load failure (unsupported format, missing file) is reported as
					// ArgumentException with the file name. The Bitmap is disposed once sent.
					no = new Bitmap(imageFile);

				}catch(Exception e){
					throw new ArgumentException("Imagefile Read Error(" + imageFile + ")");
				}


				using( no )
				{
					byte[] buf = stream_image_raw( no ) ;

					unsafe	
					{		
						// buf[0] needs at least one element. A bitmap with zero width or height gives
						// an empty buffer and an IndexOutOfRangeException. The pin only lasts for the
						// call, so the receiver must use or copy the bytes before it returns.
						fixed( byte* buf_adr = &buf[0] ) {
							// The 0 marks the buffer as raw RGB. Width and height are needed because
							// the buffer has no header.
							w.setPageImageData_net( (sbyte*)buf_adr , buf.Length, xpos, ypos, mag, 0, no.Width, no.Height );
						}
					}
				}

			} // none-JPEG image
		}


		/// <summary>
		/// Put an image(jpg,bmp,gif) read by Bitmap in the current page
		/// </summary>
		/// <param name="myBitmap">Bitmap</param>
		/// <param name="xpos">x coordinates</param>
		/// <param name="ypos">y coordinates</param>
		/// <param name="mag">height in 1/72 inch of the image</param>
		public void setPageImageData(Bitmap myBitmap, float xpos, float ypos, float mag)
		{

			// RawFormat is the format the Bitmap was loaded from, not its pixel format. A Bitmap
			// built in memory is not Jpeg here and goes through the raw path.
			if( myBitmap.RawFormat.Equals(ImageFormat.Jpeg) ) {
				// Bitmap で開いたイメージが JPEG

				byte[] buf = stream_image_jpeg( myBitmap ) ;

				unsafe	
				{		
					fixed( byte* buf_adr = &buf[0] ) {
						// The 1 marks the buffer as JPEG bytes. It is a fresh encoding of the
						// Bitmap, not the source file's bytes.
						w.setPageImageData_net( (sbyte*)buf_adr , buf.Length, xpos, ypos, mag, 1, myBitmap.Width, myBitmap.Height );
					}
				}

			}else{
				// その他： 生データ

				byte[] buf = stream_image_raw( myBitmap ) ;

				unsafe	
				{		
					fixed( byte* buf_adr = &buf[0] ) {
						w.setPageImageData_net( (sbyte*)buf_adr , buf.Length, xpos, ypos, mag, 0, myBitmap.Width, myBitmap.Height );
					}
				}
			}

		}
		
		/// <summary>
		/// Set an image(jpg,bmp,gif) in a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="imageFile">Name of the image</param>
		/// <param name="mag">height in 1/72 inch of the image</param>
		/// <param name="align">Horizontal position in field</param>
		/// <param name="valign">Vertical position in field</param>
		public void setPageFieldImageData(String fieldName, String imageFile, float mag, int align, int valign)
		{
			setPageFieldImageData(fieldName, imageFile, mag , align , valign, 0 ) ;
		}

		/// <summary>
		/// Set an image(jpg,bmp,gif) in a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="imageFile">Name of the image</param>
		/// <param name="mag">Magnification rate in %</param>
		/// <param name="align">Horizontal position in field</param>
		/// <param name="valign">Vertical position in field</param>
		/// <param name="mask_mode">Enable to make mask by specific color</param>
		public void setPageFieldImageData(String fieldName, String imageFile, float mag, int align, int valign, int mask_mode)
		{
			// イメージファイルの先頭16バイトを取得する
			byte[] header = new byte [16] ;
                	FileStream srcFile = new FileStream(imageFile, FileMode.Open,FileAccess.Read,FileShare.Read);
                	srcFile.Read(header, 0, 16) ;
                	srcFile.Close();

                	if(header[6] == 74 && header[7] == 70 && header[8] == 73 && header[9] == 70) {
                   		//JFIFがあったら JPEG

				// イメージファイルがJPEG
				w.setPageFieldImageData(fieldName ,imageFile, mag, align, valign, mask_mode);

			}else{
				// その他：Bitmap(PNG/BMP/GIF/ICO...) で開く

				Bitmap no;
		

				try
				{
					// This has the same load and error handling as the page-image path. The Bitmap
					// is disposed once sent here too.
					no = new Bitmap(imageFile);

				}catch(Exception e){
					throw new ArgumentException("Imagefile Read Error(" + imageFile + ")");
				}


				using( no )
				{
					byte[] buf = stream_image_raw( no ) ;

					unsafe	
					{		
						fixed( byte* buf_adr = &buf[0] ) {
							// The 0 marks raw RGB, as in the page-image path. mask_mode is passed
							// through unchanged.
							w.setPageFieldImageData_net(fieldName, (sbyte*)buf_adr , buf.Length, mag, 0, no.Width, no.Height, align, valign, mask_mode);
						}
					}
				}

			} // none-JPEG image
		}

		/// <summary>
		/// Set an image(jpg,bmp,gif) read by Bitmap in a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="myBitmap">Bitmap</param>
		/// <param name="mag">height in 1/72 inch of the image</param>
		/// <param name="align">Horizontal position in field</param>
		/// <param name="valign">Vertical position in field</param>
		public void setPageFieldImageData(String fieldName, Bitmap myBitmap, float mag, int align, int valign)
		{
			setPageFieldImageData(fieldName, myBitmap, mag , align , valign, 0 ) ;
		}

		/// <summary>
		/// Set an image(jpg,bmp,gif) in a page field
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="myBitmap">Bitmap</param>
		/// <param name="mag">Magnification rate in %</param>
		/// <param name="align">Horizontal position in field</param>
		/// <param name="valign">Vertical position in field</param>
		/// <param name="mask_mode">Enable to make mask by specific color</param>
		public void setPageFieldImageData(String fieldName, Bitmap myBitmap, float mag, int align, int valign, int mask_mode)
		{
			if( myBitmap.RawFormat.Equals(ImageFormat.Jpeg) ) {
				// Bitmap で開いたイメージが JPEG

				byte[] buf = stream_image_jpeg( myBitmap ) ;

				unsafe	
				{		
					fixed( byte* buf_adr = &buf[0] ) {
						// The 1 marks the buffer as JPEG bytes.
						w.setPageFieldImageData_net(fieldName, (sbyte*)buf_adr , buf.Length, mag, 1, myBitmap.Width, myBitmap.Height , align , valign, mask_mode );
					}
				}

			}else{
				// その他： 生データ

				byte[] buf = stream_image_raw( myBitmap ) ;

				unsafe	
				{		
					fixed( byte* buf_adr = &buf[0] ) {
						w.setPageFieldImageData_net(fieldName, (sbyte*)buf_adr , buf.Length, mag, 0, myBitmap.Width, myBitmap.Height , align , valign, mask_mode );
					}
				}
			}
		}


		/// <summary>
		/// Bitmap を JPEG に変換してバイト配列で返す
		/// </summary>
		byte[] stream_image_jpeg ( Bitmap myBitmap ) 
		{
			//一回JPEGに変換する

			// 画像クォリティ
			EncoderParameters encoderParameters = new EncoderParameters(2);
			// Quality 100 and 24-bit colour are set so the re-encode loses as little as possible
			// before the data goes into the PDF.
			EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, 100L);
			EncoderParameter encoderParameter2 = new EncoderParameter(Encoder.ColorDepth, 24L);
			encoderParameters.Param[0] = encoderParameter;
			encoderParameters.Param[1] = encoderParameter2;

			ImageCodecInfo myImageCodecInfo = null;
			ImageCodecInfo[] codecs;
			codecs = ImageCodecInfo.GetImageEncoders();
			// If no encoder has the image/jpeg MIME type, myImageCodecInfo stays null and Save
			// fails. When several match, the last one wins.
			foreach (ImageCodecInfo myCodecInfo in codecs) {
				if (myCodecInfo.MimeType == "image/jpeg") 
					myImageCodecInfo = myCodecInfo;
			}

			MemoryStream destBitmapStream = new MemoryStream();
			myBitmap.Save( destBitmapStream, myImageCodecInfo , encoderParameters);
			byte[] buf = destBitmapStream.ToArray();

			return buf;
		}

		/// <summary>
		/// Bitmap を 直接解析して バイト配列に１行ずつ格納する
		/// </summary>
		byte[] stream_image_raw ( Bitmap myBitmap) 
		{

			// The buffer holds 3 bytes per pixel, row by row from the top, with no row padding and
			// no alpha. A 100x50 image gives 100*50*3 = 15000 bytes. This is the layout the
			// receiver gets with format flag 0 plus width and height.
			int image_length = myBitmap.Height * myBitmap.Width * 3 ;

			byte[] buf =new byte[ image_length ] ;
			int buf_counter = 0 ;

			for(int y=0; y<myBitmap.Height; y++ ) {
				for( int x=0 ; x<myBitmap.Width ; x++ ) {

					// ToArgb packs a colour as 0xAARRGGBB. Alpha is dropped, so transparent pixels
					// keep whatever colour they hold. GetPixel is called once per pixel, so the
					// cost grows with width*height.
					System.Int32 rgb = myBitmap.GetPixel(x, y).ToArgb() ;

					// Shifting right by 16 gives red, by 8 green, and the low byte blue. For
					// 0xFF336699 the bytes written are 0x33, 0x66, 0x99.
					buf[ buf_counter ] = (byte)((rgb >> 16) & 0xff); 
					buf[ buf_counter + 1 ] = (byte)((rgb >> 8) & 0xff); 
					buf[ buf_counter + 2 ] = (byte)((rgb ) & 0xff); 
					
					buf_counter += 3 ;
			
				}
			}

			return buf;
		}

		/// <summary>
		/// Change current page fields in a array
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="numberOfElement">Number of elelment</param>
		/// <param name="gapPt">Distalce between each elements(in 1/72 inch)</param>
		public void makeArrayPageField(string fieldName, int numberOfElement, float gapPt)
		{
			w.makeArrayPageField( fieldName, numberOfElement, gapPt); 
		}	

		/// <summary>
		/// Draws a line in the current page
		/// </summary>
		/// <param name="x1">start x position of the line</param>
		/// <param name="y1">start y position of the line</param>
		/// <param name="x2">end x position of the line</param>
		/// <param name="y2">end y position of the line</param>
		/// <param name="width">width of the line</param>
		/// <param name="dash1">black length</param>
		/// <param name="dash2">white length</param>
		/// <param name="dash3">black length</param>
		/// <param name="dash4">white length</param>
		public void drawLine(float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4)
		{

			w.drawLine( x1,  y1,  x2,  y2,  width,  dash1,  dash2,  dash3,  dash4);
		}

		/// <summary>
		/// Draws a box in the current page
		/// </summary>
		/// <param name="x1">left x position of the box</param>
		/// <param name="y1">bottom y position of the box</param>
		/// <param name="x2">right x position of the box</param>
		/// <param name="y2">top y position of the box</param>
		/// <param name="width">width of the line</param>
		/// <param name="dash1">black length</param>
		/// <param name="dash2">white length</param>
		/// <param name="dash3">black length</param>
		/// <param name="dash4">white length</param>
		public void drawBox(float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4)
		{

			w.drawBox( x1,  y1,  x2,  y2,  width,  dash1,  dash2,  dash3,  dash4);
		}

	} // class FastPDFGen

} // MIDATRO
