namespace MIDATRO{
	using System;
	unsafe public class WFastPDFGen{

		/// <summary>
		/// This is the native engine instance. Its leading bytes also hold the error message of the
		/// last call, starting with zero when that call succeeded.
		/// </summary>
		public MFastPDFGen* p;

		public WFastPDFGen(string filepath){
			MFastPDFGen* mem;
			// Raw storage is allocated first, then the engine is constructed in place with the path.
			mem = (MFastPDFGen*)Native.@new(1928760u);
			if (mem != null){
				p = Native.construct(mem,filepath);
			}
			else{
				p = null;
			}
			// After every native call the engine's first byte is checked. A nonzero value means it
			// holds a null-terminated error message in the native 8-bit encoding, and that message
			// becomes the exception text. Field-data calls and the constructor raise
			// ArgumentException; the other calls raise MemberAccessException. A failed constructor
			// releases the engine before it throws, as the caller gets no instance to release.
			if (*(sbyte*)p != 0){
				String message = new String((sbyte*)p);
				__dtor();
				throw new ArgumentException(message);
			}
		}

		public void endPage(){
			Native.endPage(p);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void start(string filename){
			Native.start(p,filename);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void finish(){
			Native.finish(p);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldScriptValue(string fieldName, string value){
			Native.setPageFieldScriptValue(p,fieldName,value);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldData(string fieldName, string data){
			Native.setPageFieldData(p,fieldName,data);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldDataWithAttribute(string fieldName, string data,
				float align, float valign, int font_style, string font_name, int font_size,
				float border, float padding, float leading, float rotate){
			// The native argument order differs from this signature: font_name goes right after
			// align, ahead of valign.
			Native.setPageFieldDataWithAttribute(p,fieldName,data,align,font_name,valign,font_style,font_size,border,padding,leading,rotate);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldInvisible(string fieldName){
			Native.setPageFieldInvisible(p,fieldName);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void startPage(string filename){
			Native.startPage(p,filename);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageImageData(string imageFile, float xpos, float ypos,
				float mag){
			Native.setPageImageData(p,imageFile,xpos,ypos,mag);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageImageData_net(sbyte* img, int img_size, float xpos,
				float ypos, float mag, int jpeg, int width, int height){
			// img is a raw pointer, so the caller must keep img_size readable bytes there, pinned
			// or unmanaged, until this call returns.
			Native.setPageImageData_net(p,img,img_size,xpos,ypos,mag,jpeg,width,height);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldImageData(string fieldName, string imageFile,
				float mag, int align, int valign, int mask_mode){
			Native.setPageFieldImageData(p,fieldName,imageFile,mag,align,valign,mask_mode);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldImageData_net(string fieldName, sbyte* img, int img_size, float mag, int jpeg, int width, int height, int align, int valign, int mask_mode){
			Native.setPageFieldImageData_net(p,fieldName,img,img_size,mag,jpeg,width,height,align,valign,mask_mode);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setCryptMode(string userPassword, string ownerPassword, int print, int modify,
				int copy, int annotate){
			Native.setCryptMode(p,userPassword,ownerPassword,print,modify,copy,annotate);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void makeArrayPageField(string fieldName, int numberOfElement, float gapPt){
			Native.makeArrayPageField(p,fieldName,numberOfElement,gapPt);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void drawLine(float x1, float y1, float x2, float y2,
				float width, int dash1, int dash2, int dash3, int dash4){
			Native.drawLine(p,x1,y1,x2,y2,width,dash1,dash2,dash3,dash4);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void drawBox(float x1, float y1, float x2, float y2,
				float width,int dash1,int dash2,int dash3,int dash4){
			Native.drawBox(p,x1,y1,x2,y2,width,dash1,dash2,dash3,dash4);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setYenSign(int yenSign){
			Native.setYenSign(p,yenSign);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void compressField(){
			Native.compressField(p);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		/// <summary>
		/// Destroys the engine and frees its memory; the finalizer does the same for an instance
		/// that is dropped without this call.
		/// </summary>
		public void __dtor(){
			if (p != null){
				Native.destruct(p);
				Native.delete(p);
				p = null;
			}
			GC.SuppressFinalize(this);
		}

		~WFastPDFGen(){
			__dtor();
		}
	}
}
