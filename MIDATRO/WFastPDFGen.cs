namespace MIDATRO{
	using System;
	unsafe public class WFastPDFGen{

		/// <summary>
		/// This is the native engine instance. Its leading bytes also hold the error message of the
		/// last call, starting with zero when that call succeeded.
		/// </summary>
		public MFastPDFGen* p;

		public WFastPDFGen(string str1){
			MFastPDFGen* tmp;
			MFastPDFGen* mem;
			// Raw storage is allocated first, then the engine is constructed in place with the
			// template string.
			mem = (MFastPDFGen*)Native.@new(1928760u);
			if (mem != null){
				tmp = Native.construct(mem,str1);
			}
			else{
				tmp = null;
			}
			p = tmp;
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

		public void start(string str1){
			Native.start(p,str1);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void finish(){
			Native.finish(p);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldScriptValue(string str1, string str2){
			Native.setPageFieldScriptValue(p,str1,str2);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldData(string str1, string str2){
			Native.setPageFieldData(p,str1,str2);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldDataWithAttribute(string str1, string str2,
				float op3, float op4, int op5, string str6, int op7,
				float op8, float op9, float op10, float op11){
			// The native argument order differs from this signature: str6 goes right after op3,
			// ahead of op4.
			Native.setPageFieldDataWithAttribute(p,str1,str2,op3,str6,op4,op5,op7,op8,op9,op10,op11);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void setPageFieldInvisible(string str1){
			Native.setPageFieldInvisible(p,str1);
			if (*(sbyte*)p != 0) throw new ArgumentException(
				new String((sbyte*)p));
		}

		public void startPage(string str1){
			Native.startPage(p,str1);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageImageData(string str1, float op2, float op3,
				float op4){
			Native.setPageImageData(p,str1,op2,op3,op4);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageImageData_net(sbyte* img1, int img_size, float op2,
				float op3, float op4, int op5, int op6, int op7){
			// img1 is a raw pointer, so the caller must keep img_size readable bytes there, pinned
			// or unmanaged, until this call returns.
			Native.setPageImageData_net(p,img1,img_size,op2,op3,op4,op5,op6,op7);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldImageData(string str0, string str1,
				float op2, int op3, int op4, int op5){
			Native.setPageFieldImageData(p,str0,str1,op2,op3,op4,op5);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setPageFieldImageData_net(string str0, sbyte* img1, int img_size, float op4, int op5, int op6, int op7, int op8, int op9, int op10){
			Native.setPageFieldImageData_net(p,str0,img1,img_size,op4,op5,op6,op7,op8,op9,op10);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setCryptMode(string str1, string str2, int op3, int op4,
				int op5, int op6){
			Native.setCryptMode(p,str1,str2,op3,op4,op5,op6);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void makeArrayPageField(string str1, int op2, float op3){
			Native.makeArrayPageField(p,str1,op2,op3);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void drawLine(float op1, float op2, float op3, float op4,
				float op5, int op6, int op7, int op8, int op9){
			Native.drawLine(p,op1,op2,op3,op4,op5,op6,op7,op8,op9);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void drawBox(float op1, float op2, float op3, float op4,
				float op5,int op6,int op7,int op8,int op9){
			Native.drawBox(p,op1,op2,op3,op4,op5,op6,op7,op8,op9);
			if (*(sbyte*)p != 0) throw new MemberAccessException(
				new String((sbyte*)p));
		}

		public void setYenSign(int op1){
			Native.setYenSign(p,op1);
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
