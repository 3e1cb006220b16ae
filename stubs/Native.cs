/*
 * Stand-in for the native PDF engine that WFastPDFGen calls: the engine itself is not to be had, so
 * these entry points, in the forms WFastPDFGen calls them, hand the PDF work to PdfEngine (PDFsharp).
 * @new gives zeroed unmanaged memory; construct ties a PdfEngine to it, destruct unties it and delete
 * frees the memory. Every call first sets the block's first byte to 0 and, on failure, writes its
 * message there as a NUL-terminated UTF-8 string.
 */
namespace MIDATRO {
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>The engine's memory block; its leading bytes hold the last call's error message.</summary>
	public struct MFastPDFGen {
		public byte status;
	}

	public static unsafe class Native {
		const int MessageLimit = 1023;
		static readonly Dictionary<IntPtr, PdfEngine> engines = new Dictionary<IntPtr, PdfEngine>();

		public static void* @new(uint size) {
			IntPtr mem = Marshal.AllocHGlobal((int)size);
			byte* b = (byte*)mem;
			for (uint i = 0; i < size; i++) b[i] = 0;
			return (void*)mem;
		}

		public static MFastPDFGen* construct(MFastPDFGen* p, string directory) {
			*(byte*)p = 0;
			lock (engines) engines[(IntPtr)p] = new PdfEngine(directory);
			return p;
		}

		public static void destruct(MFastPDFGen* p) {
			lock (engines) engines.Remove((IntPtr)p);
		}

		public static void delete(void* mem) {
			Marshal.FreeHGlobal((IntPtr)mem);
		}

		static void Run(MFastPDFGen* p, Action<PdfEngine> call) {
			*(byte*)p = 0;
			PdfEngine engine;
			lock (engines) engine = engines[(IntPtr)p];
			try {
				call(engine);
			} catch (Exception e) {
				string message = e.Message.Length > 0 ? e.Message : e.GetType().Name;
				byte[] text = Encoding.UTF8.GetBytes(message);
				int n = Math.Min(text.Length, MessageLimit);
				Marshal.Copy(text, 0, (IntPtr)p, n);
				((byte*)p)[n] = 0;
			}
		}

		static byte[] Copy(sbyte* img, int size) {
			byte[] data = new byte[size];
			Marshal.Copy((IntPtr)img, data, 0, size);
			return data;
		}

		public static void start(MFastPDFGen* p, string fileName) { Run(p, e => e.Start(fileName)); }
		public static void startPage(MFastPDFGen* p, string template) { Run(p, e => e.StartPage(template)); }
		public static void endPage(MFastPDFGen* p) { Run(p, e => e.EndPage()); }
		public static void finish(MFastPDFGen* p) { Run(p, e => e.Finish()); }
		public static void compressField(MFastPDFGen* p) { Run(p, e => e.Compress = true); }
		public static void setYenSign(MFastPDFGen* p, int on) { Run(p, e => e.YenSign = on != 0); }

		public static void setCryptMode(MFastPDFGen* p, string user, string owner, int print, int modify, int copy, int annotate) {
			Run(p, e => e.SetCryptMode(user, owner, print != 0, modify != 0, copy != 0, annotate != 0));
		}

		public static void setPageFieldData(MFastPDFGen* p, string field, string data) {
			Run(p, e => e.DrawText(field, data, 0, 0, 0, null, 0, 0, 0, 0, 0));
		}

		public static void setPageFieldDataWithAttribute(MFastPDFGen* p, string field, string data, float align, string fontName,
				float valign, int fontStyle, int fontSize, float border, float padding, float leading, float rotate) {
			Run(p, e => e.DrawText(field, data, align, valign, fontStyle, fontName, fontSize, border, padding, leading, rotate));
		}

		public static void setPageFieldInvisible(MFastPDFGen* p, string field) { Run(p, e => e.SetInvisible(field)); }
		public static void setPageFieldScriptValue(MFastPDFGen* p, string field, string value) { Run(p, e => e.SetScript(field, value)); }
		public static void makeArrayPageField(MFastPDFGen* p, string field, int count, float gap) { Run(p, e => e.MakeArray(field, count, gap)); }

		public static void setPageImageData(MFastPDFGen* p, string path, float x, float y, float mag) {
			Run(p, e => e.DrawImage(e.ImageFromFile(path), x, y, mag));
		}

		public static void setPageImageData_net(MFastPDFGen* p, sbyte* img, int size, float x, float y, float mag, int jpeg, int width, int height) {
			byte[] data = Copy(img, size);
			Run(p, e => e.DrawImage(e.ImageFromBuffer(data, jpeg, width, height), x, y, mag));
		}

		public static void setPageFieldImageData(MFastPDFGen* p, string field, string path, float mag, int align, int valign, int mask) {
			Run(p, e => e.DrawFieldImage(field, e.ImageFromFile(path), mag, align, valign, mask));
		}

		public static void setPageFieldImageData_net(MFastPDFGen* p, string field, sbyte* img, int size, float mag, int jpeg, int width, int height,
				int align, int valign, int mask) {
			byte[] data = Copy(img, size);
			Run(p, e => e.DrawFieldImage(field, e.ImageFromBuffer(data, jpeg, width, height), mag, align, valign, mask));
		}

		public static void drawLine(MFastPDFGen* p, float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4) {
			Run(p, e => e.DrawLine(x1, y1, x2, y2, width, new[] { dash1, dash2, dash3, dash4 }));
		}

		public static void drawBox(MFastPDFGen* p, float x1, float y1, float x2, float y2, float width, int dash1, int dash2, int dash3, int dash4) {
			Run(p, e => e.DrawBox(x1, y1, x2, y2, width, new[] { dash1, dash2, dash3, dash4 }));
		}
	}
}
