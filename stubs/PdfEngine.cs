/*
 * Part of the stand-in for the native PDF engine (see Native.cs): one instance's state and the PDF
 * work, done with PDFsharp. A template is a text file, # starting a comment: "page WIDTH HEIGHT" and
 * one "field NAME X Y WIDTH HEIGHT [FONTSIZE]" line a field, in points from the page's bottom-left.
 * Text uses Debian's IPA Gothic unless a TrueType file is named.
 */
namespace MIDATRO {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using PdfSharp.Drawing;
	using PdfSharp.Fonts;
	using PdfSharp.Pdf;
	using PdfSharp.Pdf.Advanced;

	class PdfEngine {
		const string DefaultFont = "/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf";
		const string FontFolder = "/usr/share/fonts";
		const double DefaultFontSize = 10.5;

		class Field {
			public XRect Box;
			public double FontSize;
		}

		/// <summary>Serves TrueType files by path: the family name that PdfEngine gives is the file's path.</summary>
		class FileFontResolver : IFontResolver {
			public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) {
				return new FontResolverInfo(familyName, bold, italic);
			}
			public byte[] GetFont(string faceName) {
				return File.ReadAllBytes(faceName);
			}
		}

		static PdfEngine() {
			GlobalFontSettings.FontResolver = new FileFontResolver();
		}

		readonly string directory;
		string fileName;
		PdfDocument document;
		PdfPage page;
		XGraphics graphics;
		Dictionary<string, Field> fields;
		HashSet<string> invisible;
		string userPassword, ownerPassword;
		bool[] permissions;

		public bool Compress;
		public bool YenSign;

		public PdfEngine(string directory) {
			this.directory = directory;
		}

		public void Start(string name) {
			if (document != null) throw new InvalidOperationException("Document Already Started(" + name + ")");
			bool inDirectory = !Path.IsPathRooted(name) && !string.IsNullOrEmpty(directory) && Directory.Exists(directory);
			fileName = inDirectory ? Path.Combine(directory, name) : name;
			document = new PdfDocument();
		}

		public void StartPage(string template) {
			CheckBetweenPages();
			double width = 0, height = 0;
			var read = new Dictionary<string, Field>();
			string[] lines;
			try {
				lines = File.ReadAllLines(template);
			} catch (Exception) {
				throw new FileNotFoundException("Template Read Error(" + template + ")");
			}
			foreach (string line in lines) {
				string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				double[] n = words.Skip(words[0] == "field" ? 2 : 1).Select(ParseNumber).ToArray();
				if (words[0] == "page" && n.Length == 2 && !n.Contains(double.NaN)) {
					width = n[0];
					height = n[1];
				} else if (words[0] == "field" && (n.Length == 4 || n.Length == 5) && !n.Contains(double.NaN)) {
					read[words[1]] = new Field { Box = new XRect(n[0], n[1], n[2], n[3]), FontSize = n.Length == 5 ? n[4] : DefaultFontSize };
				} else {
					throw new FormatException("Template Format Error(" + template + ": " + line.Trim() + ")");
				}
			}
			if (width <= 0 || height <= 0) throw new FormatException("Template Format Error(" + template + ": no page size)");
			page = document.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			graphics = XGraphics.FromPdfPage(page);
			fields = read;
			invisible = new HashSet<string>();
		}

		static double ParseNumber(string word) {
			double value;
			return double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
		}

		public void EndPage() {
			CheckPage();
			graphics.Dispose();
			graphics = null;
			page = null;
		}

		public void Finish() {
			CheckBetweenPages();
			document.Options.CompressContentStreams = Compress;
			if (permissions != null) {
				var security = document.SecuritySettings;
				security.UserPassword = userPassword ?? "";
				// Encryption needs an owner password; an unnamed one is random, so no one can use it.
				security.OwnerPassword = string.IsNullOrEmpty(ownerPassword) ? Guid.NewGuid().ToString("N") : ownerPassword;
				security.PermitPrint = security.PermitFullQualityPrint = permissions[0];
				security.PermitModifyDocument = security.PermitAssembleDocument = permissions[1];
				security.PermitExtractContent = permissions[2];
				security.PermitAnnotations = security.PermitFormsFill = permissions[3];
			}
			PdfDocument written = document;
			document = null;
			written.Save(fileName);
		}

		public void SetCryptMode(string user, string owner, bool print, bool modify, bool copy, bool annotate) {
			userPassword = user;
			ownerPassword = owner;
			permissions = new[] { print, modify, copy, annotate };
		}

		/// <summary>startPage and finish need a started document with no page open.</summary>
		void CheckBetweenPages() {
			if (document == null) throw new InvalidOperationException("Document Not Started");
			if (page != null) throw new InvalidOperationException("Page Not Ended");
		}

		void CheckPage() {
			if (page == null) throw new InvalidOperationException("Page Not Started");
		}

		Field GetField(string name) {
			CheckPage();
			Field field;
			if (name == null || !fields.TryGetValue(name, out field)) throw new KeyNotFoundException("Field Not Found(" + name + ")");
			return field;
		}

		/// <summary>A rectangle given from the page's bottom-left, in XGraphics' top-left coordinates.</summary>
		XRect ToGraphics(XRect box) {
			return new XRect(box.X, page.Height.Point - box.Y - box.Height, box.Width, box.Height);
		}

		public void DrawText(string name, string text, float align, float valign, int style, string fontName, double fontSize,
				double border, double padding, double leading, double rotate) {
			Field field = GetField(name);
			if (invisible.Contains(name)) return;
			text = text ?? "";
			if (YenSign) text = text.Replace('\\', '\u00A5');
			XFont font = new XFont(FontPath(fontName), fontSize > 0 ? fontSize : field.FontSize, (XFontStyleEx)(style & 3));
			XRect box = ToGraphics(field.Box);
			if (border > 0) graphics.DrawRectangle(new XPen(XColors.Black, border), box);
			XGraphicsState state = graphics.Save();
			graphics.RotateAtTransform(-rotate, box.TopLeft);
			List<string> lines = Wrap(text, font, box.Width - 2 * padding);
			double lineHeight = font.GetHeight() + leading;
			double y = box.Top + padding;
			if (valign == 1) y = box.Top + (box.Height - lines.Count * lineHeight + leading) / 2;
			else if (valign == 2) y = box.Bottom - padding - lines.Count * lineHeight + leading;
			foreach (string line in lines) {
				double width = graphics.MeasureString(line, font).Width;
				double x = box.Left + padding;
				if (align == 1) x = box.Left + (box.Width - width) / 2;
				else if (align == 2) x = box.Right - padding - width;
				graphics.DrawString(line, font, XBrushes.Black, x, y, XStringFormats.TopLeft);
				y += lineHeight;
			}
			graphics.Restore(state);
		}

		/// <summary>Splits text at \n, then wraps each line at the last space, or the last character, that fits.</summary>
		List<string> Wrap(string text, XFont font, double width) {
			var lines = new List<string>();
			foreach (string paragraph in text.Split('\n')) {
				string line = "";
				foreach (char c in paragraph) {
					if (line.Length > 0 && graphics.MeasureString(line + c, font).Width > width) {
						int space = line.LastIndexOf(' ');
						if (c == ' ' || space <= 0) {
							lines.Add(line);
							line = "";
							if (c == ' ') continue;
						} else {
							lines.Add(line.Substring(0, space));
							line = line.Substring(space + 1);
						}
					}
					line += c;
				}
				lines.Add(line);
			}
			return lines;
		}

		static string FontPath(string name) {
			if (string.IsNullOrEmpty(name)) return DefaultFont;
			if (File.Exists(name)) return Path.GetFullPath(name);
			string found = Directory.GetFiles(FontFolder, name, SearchOption.AllDirectories).FirstOrDefault();
			if (found == null) throw new FileNotFoundException("Font Read Error(" + name + ")");
			return found;
		}

		public void SetInvisible(string name) {
			GetField(name);
			invisible.Add(name);
		}

		public void SetScript(string name, string value) {
			Field field = GetField(name);
			var action = new PdfDictionary(document);
			action.Elements["/S"] = new PdfName("/JavaScript");
			action.Elements["/JS"] = new PdfString(value ?? "");
			var widget = new PdfDictionary(document);
			widget.Elements["/Type"] = new PdfName("/Annot");
			widget.Elements["/Subtype"] = new PdfName("/Widget");
			widget.Elements["/T"] = new PdfString(name);
			widget.Elements["/Rect"] = new PdfRectangle(field.Box);
			widget.Elements["/A"] = action;
			document.Internals.AddObject(widget);
			PdfArray annotations = page.Elements.GetArray("/Annots");
			if (annotations == null) page.Elements["/Annots"] = annotations = new PdfArray(document);
			annotations.Elements.Add(widget.Reference);
		}

		public void MakeArray(string name, int count, float gap) {
			Field field = GetField(name);
			fields.Remove(name);
			for (int i = 0; i < count; i++) {
				XRect box = field.Box;
				box.Offset(0, -i * gap);
				fields[name + "[" + i + "]"] = new Field { Box = box, FontSize = field.FontSize };
			}
		}

		public XImage ImageFromFile(string path) {
			CheckPage();
			try {
				return XImage.FromFile(path);
			} catch (Exception) {
				throw new IOException("Imagefile Read Error(" + path + ")");
			}
		}

		/// <summary>JPEG bytes (jpeg 1), or rows of RGB pixels, top to bottom, made into a 24-bit BMP.</summary>
		public XImage ImageFromBuffer(byte[] data, int jpeg, int width, int height) {
			CheckPage();
			if (jpeg == 1) return XImage.FromStream(new MemoryStream(data));
			if (width <= 0 || height <= 0 || data.Length < width * height * 3) throw new ArgumentException("Image Data Error");
			int stride = (width * 3 + 3) & ~3;
			var bmp = new MemoryStream();
			var writer = new BinaryWriter(bmp);
			writer.Write((byte)'B');
			writer.Write((byte)'M');
			foreach (int value in new[] { 54 + stride * height, 0, 54, 40, width, height }) writer.Write(value);
			writer.Write((short)1);
			writer.Write((short)24);
			foreach (int value in new[] { 0, stride * height, 2835, 2835, 0, 0 }) writer.Write(value);
			for (int y = height - 1; y >= 0; y--) {
				for (int x = 0; x < width; x++) {
					int i = (y * width + x) * 3;
					writer.Write(data[i + 2]);
					writer.Write(data[i + 1]);
					writer.Write(data[i]);
				}
				for (int pad = width * 3; pad < stride; pad++) writer.Write((byte)0);
			}
			bmp.Position = 0;
			return XImage.FromStream(bmp);
		}

		/// <summary>Draws the image with its lower-left corner at (x, y), at its pixel size times mag points.</summary>
		public void DrawImage(XImage image, double x, double y, double mag) {
			double width = image.PixelWidth * mag, height = image.PixelHeight * mag;
			graphics.DrawImage(image, ToGraphics(new XRect(x, y, width, height)));
		}

		public void DrawFieldImage(string name, XImage image, float mag, int align, int valign, int mask) {
			XRect box = GetField(name).Box;
			if (invisible.Contains(name)) return;
			double width = image.PixelWidth * mag, height = image.PixelHeight * mag;
			double x = box.X, y = box.Y + box.Height - height;
			if (align == 1) x = box.X + (box.Width - width) / 2;
			else if (align == 2) x = box.X + box.Width - width;
			if (valign == 1) y = box.Y + (box.Height - height) / 2;
			else if (valign == 2) y = box.Y;
			PdfDictionary images = page.Resources.Elements.GetDictionary("/XObject");
			string[] before = images == null ? new string[0] : images.Elements.Keys.ToArray();
			DrawImage(image, x, y, mag);
			if (mask == 0) return;
			// White, and the near-white that JPEG gives it, becomes transparent: a colour-key mask.
			images = page.Resources.Elements.GetDictionary("/XObject");
			foreach (string key in images.Elements.Keys.Except(before)) {
				var added = (PdfDictionary)((PdfReference)images.Elements[key]).Value;
				added.Elements["/Mask"] = new PdfArray(document, new PdfInteger(250), new PdfInteger(255),
					new PdfInteger(250), new PdfInteger(255), new PdfInteger(250), new PdfInteger(255));
			}
		}

		XPen Pen(double width, int[] dash) {
			var pen = new XPen(XColors.Black, width);
			if (dash.Any(d => d != 0) && width > 0) {
				// PDFsharp scales a dash pattern by the pen's width; these lengths are in points.
				pen.DashStyle = XDashStyle.Custom;
				pen.DashPattern = dash.Select(d => d / width).ToArray();
			}
			return pen;
		}

		public void DrawLine(double x1, double y1, double x2, double y2, double width, int[] dash) {
			CheckPage();
			double top = page.Height.Point;
			graphics.DrawLine(Pen(width, dash), x1, top - y1, x2, top - y2);
		}

		public void DrawBox(double x1, double y1, double x2, double y2, double width, int[] dash) {
			CheckPage();
			graphics.DrawRectangle(Pen(width, dash), ToGraphics(new XRect(x1, y1, x2 - x1, y2 - y1)));
		}
	}
}
