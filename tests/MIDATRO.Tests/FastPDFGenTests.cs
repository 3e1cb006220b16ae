/*
 * Exercises FastPDFGen end to end: each test builds a document in a temporary folder of its own,
 * then checks the written out.pdf with the command-line tools pdfinfo, pdftotext and pdfimages, or
 * by matching operators in the raw PDF text. Tests keep the order of calls the generator needs:
 * start, startPage, drawing calls, endPage, then finish. StartPage and Finish wrap the opening and
 * closing halves of that sequence. Positions are given from the bottom-left of the 300 pt high
 * template page, so a field's top edge shows up at 300 minus that value in pdftotext's top-based
 * boxes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MIDATRO;
using Xunit;

public class FastPDFGenTests : IDisposable {
	/// <summary>
	/// xUnit makes a new instance per test, so each test gets a fresh folder and tests cannot
	/// overwrite one another's out.pdf or templates.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "midatro-" + Guid.NewGuid().ToString("N"));
	readonly string pdf;

	public FastPDFGenTests() {
		Directory.CreateDirectory(dir);
		pdf = Path.Combine(dir, "out.pdf");
	}

	public void Dispose() {
		Directory.Delete(dir, true);
	}

	/// <summary>A 400 × 300 pt template with the given field lines.</summary>
	string Template(string name, string fields) {
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, "# test page\npage 400 300\n" + fields);
		return path;
	}

	/// <summary>A started document, written to out.pdf in the test's folder, with one page from the template.</summary>
	FastPDFGen StartPage(string fields) {
		var gen = new FastPDFGen(dir);
		gen.start("out.pdf");
		gen.startPage(Template("t.tpl", fields));
		return gen;
	}

	static void Finish(FastPDFGen gen) {
		gen.endPage();
		gen.finish();
	}

	static string Tool(string name, string arguments) {
		// Standard output is redirected so the tool's report can be returned; redirection needs
		// shell execution off.
		var info = new ProcessStartInfo(name, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
		using (Process process = Process.Start(info)) {
			// Output is read to the end before WaitForExit, since waiting first can block once the
			// tool fills the pipe.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}

	/// <summary>A word's box from pdftotext -bbox: xMin, yMin, xMax, yMax, y from the page's top.</summary>
	double[] Word(string word) {
		// Runs pdftotext over the whole file each time and takes the first word element whose text
		// is exactly the given word, so a repeated word yields its earlier box.
		Match m = Regex.Match(Tool("pdftotext", "-bbox \"" + pdf + "\" -"),
			"<word xMin=\"([^\"]+)\" yMin=\"([^\"]+)\" xMax=\"([^\"]+)\" yMax=\"([^\"]+)\">" + Regex.Escape(word) + "</word>");
		Assert.True(m.Success, word + " is not on the page");
		return Enumerable.Range(1, 4).Select(i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
	}

	[Fact]
	public void SampleProgramWritesEncryptedPageWithTextAndImage() {
		// Climbs from the test's output folder until a folder named HelloClass sits beside it.
		string part = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(part, "HelloClass"))) part = Path.GetDirectoryName(part);
		part = Path.Combine(part, "HelloClass");
		string output = Path.Combine(part, "pdfgensample1_r.pdf");
		// Deleting the old output first keeps a file from an earlier run from satisfying the
		// checks.
		File.Delete(output);
		string current = Environment.CurrentDirectory;
		// The sample runs with that folder as current directory; finally restores the old one even
		// if Main throws.
		Environment.CurrentDirectory = part;
		try {
			Assembly.Load("HelloClass").GetType("HelloClass").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		} finally {
			Environment.CurrentDirectory = current;
		}
		// The sample's file must allow printing only, and must hold both strings as text and a
		// JPEG image.
		Assert.Contains("print:yes copy:no change:no addNotes:no", Tool("pdfinfo", "\"" + output + "\""));
		string text = Tool("pdftotext", "\"" + output + "\" -");
		Assert.Contains("漢字ABC", text);
		Assert.Contains("1000131-3-2-503DDDD9", text);
		Assert.Contains(" jpeg ", Tool("pdfimages", "-list \"" + output + "\""));
	}

	[Fact]
	public void TwoTemplatePagesHoldTheirFieldText() {
		FastPDFGen gen = StartPage("field a 20 250 200 30\n");
		gen.setPageFieldData("a", "first page");
		gen.endPage();
		gen.startPage(Template("second.tpl", "field b 20 20 300 40 12 # with a font size\n"));
		gen.setPageFieldData("b", "second\npage");
		Finish(gen);
		Assert.Contains("Pages:           2", Tool("pdfinfo", pdf));
		Assert.Equal("first page", Tool("pdftotext", "-f 1 -l 1 " + pdf + " -").Trim());
		Assert.Equal("second\npage", Tool("pdftotext", "-f 2 -l 2 " + pdf + " -").Trim());
		// Field b spans y 20 to 60 from the bottom, so its first line's top is expected near 300 -
		// 60 = 240 from the top.
		double[] second = Word("second");
		Assert.InRange(second[0], 19, 21);
		Assert.InRange(second[1], 300 - 60 - 1, 300 - 60 + 3);
	}

	[Fact]
	public void DiscardedOrDestroyedGeneratorsFreeTheEngineMemory() {
		// In each of 10 rounds, 10 generators are simply dropped and 10 have __dtor called on w:
		// 200 in all.
		long before = Process.GetCurrentProcess().WorkingSet64;
		for (int round = 0; round < 10; round++) {
			for (int i = 0; i < 10; i++) {
				new FastPDFGen(dir);
				new FastPDFGen(dir).w.__dtor();
			}
			// Forcing collection and waiting for pending finalizers each round lets cleanup tied
			// to collection run before measuring.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		// Growth must stay below 100 << 20 bytes, 100 MiB; a shrinking working set passes too.
		Assert.InRange(Process.GetCurrentProcess().WorkingSet64 - before, long.MinValue, 100L << 20);
	}

	[Fact]
	public void LongTextWrapsAtTheFieldWidth() {
		FastPDFGen gen = StartPage("field a 20 100 120 100\n");
		gen.setPageFieldData("a", "one two three four five six seven eight");
		Finish(gen);
		string[] lines = Tool("pdftotext", pdf + " -").Trim().Split('\n');
		Assert.True(lines.Length > 1);
		// Joining lines with single spaces must give the sentence back, so every break falls at a
		// space; the last word must end by x 140, the field's right edge.
		Assert.Equal("one two three four five six seven eight", string.Join(" ", lines));
		Assert.True(Word("eight")[2] <= 140);
	}

	[Fact]
	public void AlignmentPlacesTextInTheField() {
		FastPDFGen gen = StartPage("field c 100 200 200 30\nfield r 100 100 200 30\n");
		gen.setPageFieldDataWithAttribute("c", "MID", 1, 1, 0);
		gen.setPageFieldDataWithAttribute("r", "END", 2, 2, 0, "", 20, 1f, 4f);
		Finish(gen);
		double[] mid = Word("MID"), end = Word("END");
		// Field c spans x 100 to 300 and y 200 to 230, so centred text has its middle near x 200
		// and near 300 - 215 = 85 from the top.
		Assert.InRange((mid[0] + mid[2]) / 2, 198, 202);
		Assert.InRange((mid[1] + mid[3]) / 2, 300 - 215 - 3, 300 - 215 + 3);
		// Field r ends at x 300 and its bottom at y 100, 200 from the top; END is expected about 4
		// pt inside both and about 20 pt tall.
		Assert.InRange(end[2], 300 - 4 - 2, 300 - 4 + 1);
		Assert.InRange(end[3], 200 - 4 - 6, 200 - 4 + 1);
		Assert.InRange(end[3] - end[1], 18, 22);
	}

	[Fact]
	public void PageImageIsPlacedFromAJpegFile() {
		string jpeg = Path.Combine(dir, "i.jpg");
		using (var bitmap = new Bitmap(20, 10)) bitmap.Save(jpeg, ImageFormat.Jpeg);
		FastPDFGen gen = StartPage("");
		gen.setPageImageData(jpeg, 50, 60, 2f);
		Finish(gen);
		string[] row = Tool("pdfimages", "-list " + pdf).Split('\n')[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(new[] { "20", "10", "rgb", "3", "8", "jpeg" }, row.Skip(3).Take(6));
		// Column 12 is the horizontal resolution: 20 pixels at 2 pt each span 40 pt, 40/72 inch,
		// so 20 / (40/72) = 36 ppi.
		Assert.Equal("36", row[12]);
	}

	[Fact]
	public void EncryptionKeepsOnlyTheGivenPermissions() {
		var gen = new FastPDFGen(dir);
		// The expectations below read these as printing and adding notes refused, changing and
		// copying allowed.
		gen.setCryptMode("user", "owner", false, true, true, false);
		gen.start("out.pdf");
		gen.startPage(Template("t.tpl", "field a 20 250 200 30\n"));
		gen.setPageFieldData("a", "secret");
		Finish(gen);
		// Without the user password pdfinfo cannot open the file, so no page count is printed.
		Assert.DoesNotContain("Pages:", Tool("pdfinfo", pdf));
		Assert.Contains("print:no copy:yes change:yes addNotes:no", Tool("pdfinfo", "-upw user " + pdf));
		Assert.Equal("secret", Tool("pdftotext", "-upw user " + pdf + " -").Trim());
	}

	[Fact]
	public void CompressFieldCompressesTheContentStreams() {
		foreach (bool compress in new[] { false, true }) {
			var gen = new FastPDFGen(dir);
			if (compress) gen.compressField();
			gen.start("out.pdf");
			gen.startPage(Template("t.tpl", ""));
			gen.drawLine(10, 10, 390, 290, 1, 0, 0, 0, 0);
			Finish(gen);
			string raw = File.ReadAllText(pdf);
			// The move and line-to operators show in the raw file only while content streams stay
			// uncompressed.
			Assert.Equal(!compress, raw.Contains("10 10 m\n390 290 l"));
		}
	}

	[Fact]
	public void ErrorsReachTheCaller() {
		var gen = new FastPDFGen(dir);
		Assert.Equal("File Read Error()", Assert.Throws<ArgumentException>(() => gen.start("")).Message);
		gen.start("out.pdf");
		// After both failed templates, the valid startPage below still works on the same started
		// document.
		Assert.Contains(Path.Combine(dir, "none.tpl"), Assert.Throws<MemberAccessException>(() => gen.startPage(Path.Combine(dir, "none.tpl"))).Message);
		Assert.Throws<MemberAccessException>(() => gen.startPage(Template("bad.tpl", "field a 1 2 three 4\n")));
		Assert.Throws<MemberAccessException>(() => gen.endPage());
		gen.startPage(Template("t.tpl", "field a 20 250 200 30\n"));
		Assert.Contains("nosuch", Assert.Throws<ArgumentException>(() => gen.setPageFieldData("nosuch", "x")).Message);
		Assert.Throws<MemberAccessException>(() => gen.finish());
		File.WriteAllText(Path.Combine(dir, "x.png"), "not an image");
		Assert.Equal("Imagefile Read Error(" + Path.Combine(dir, "x.png") + ")",
			Assert.Throws<ArgumentException>(() => gen.setPageImageData(Path.Combine(dir, "x.png"), 0, 0, 1)).Message);
		Assert.Contains("nosuch", Assert.Throws<ArgumentException>(() => gen.setPageFieldScriptValue("nosuch", "x")).Message);
	}

	/// <summary>A 3 × 2 bitmap of distinct colours, white at its top-left.</summary>
	static Bitmap Pixels() {
		var bitmap = new Bitmap(3, 2);
		for (int y = 0; y < 2; y++)
			for (int x = 0; x < 3; x++) bitmap.SetPixel(x, y, x + y == 0 ? Color.White : Color.FromArgb(40 * x, 100 + 50 * y, 7));
		return bitmap;
	}

	/// <summary>Each image's drawn width, height, left and bottom, from the uncompressed page content.</summary>
	string[] Placements() {
		// This only matches uncompressed content, so callers must not call compressField.
		return Regex.Matches(File.ReadAllText(pdf), @"q (\S+) 0 0 (\S+) (\S+) (\S+) cm /I\d+ Do Q").Cast<Match>()
			.Select(m => string.Join(" ", m.Groups.Cast<Group>().Skip(1).Select(g => g.Value))).ToArray();
	}

	[Fact]
	public void BitmapsAndOtherImageFilesKeepTheirPixels() {
		string png = Path.Combine(dir, "p.png"), bmp = Path.Combine(dir, "p.bmp"), jpeg = Path.Combine(dir, "p.jpg");
		Pixels().Save(png, ImageFormat.Png);
		Pixels().Save(bmp, ImageFormat.Bmp);
		Pixels().Save(jpeg, ImageFormat.Jpeg);
		FastPDFGen gen = StartPage("");
		// At 2 pt per pixel the in-memory bitmap becomes 6 × 4 at (10, 20); the files at 1 pt per
		// pixel keep 3 × 2.
		gen.setPageImageData(Pixels(), 10, 20, 2f);
		gen.setPageImageData(png, 30, 20, 1f);
		gen.setPageImageData(bmp, 50, 20, 1f);
		gen.setPageImageData(new Bitmap(jpeg), 70, 20, 1f);
		Finish(gen);
		Assert.Equal(new[] { "6 4 10 20", "3 2 30 20", "3 2 50 20", "3 2 70 20" }, Placements());
		// Only the bitmap loaded from the JPEG file is expected to stay JPEG-encoded.
		string[] kinds = Tool("pdfimages", "-list " + pdf).Split('\n').Skip(2).Where(l => l.Length > 0)
			.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Select(w => w[3] + " " + w[4] + " " + w[8]).ToArray();
		Assert.Equal(new[] { "3 2 image", "3 2 image", "3 2 image", "3 2 jpeg" }, kinds);
		// Only the first three extracted images are compared pixel for pixel; the lossy JPEG is
		// not.
		Tool("pdfimages", "-l 1 " + pdf + " " + Path.Combine(dir, "x"));
		Bitmap expected = Pixels();
		foreach (int i in new[] { 0, 1, 2 }) {
			byte[] ppm = File.ReadAllBytes(Path.Combine(dir, "x-00" + i + ".ppm"));
			// A PPM ends with its raw RGB samples, so the last 18 bytes are the 6 pixels, 3 bytes
			// each.
			byte[] rgb = ppm.Skip(ppm.Length - 18).ToArray();
			for (int p = 0; p < 6; p++) {
				Color c = expected.GetPixel(p % 3, p / 3);
				Assert.Equal(new[] { c.R, c.G, c.B }, rgb.Skip(p * 3).Take(3));
			}
		}
	}

	[Fact]
	public void FieldImagesAreAlignedAndMasked() {
		string png = Path.Combine(dir, "p.png"), jpeg = Path.Combine(dir, "p.jpg");
		Pixels().Save(png, ImageFormat.Png);
		Pixels().Save(jpeg, ImageFormat.Jpeg);
		FastPDFGen gen = StartPage("field f 100 100 200 100\n");
		// Each image is 3 × 2 pixels at 10 pt, 30 × 20 pt, in a field spanning x 100 to 300 and y
		// 100 to 200.
		gen.setPageFieldImageData("f", jpeg, 10f, 0, 0);
		gen.setPageFieldImageData("f", png, 10f, 2, 2, 1);
		gen.setPageFieldImageData("f", Pixels(), 10f, 1, 1);
		gen.setPageFieldImageData("f", new Bitmap(jpeg), 10f, 1, 0, 1);
		Finish(gen);
		// Top-left gives (100, 200 - 20 = 180), bottom-right (300 - 30 = 270, 100), centred (100 +
		// 170/2 = 185, 100 + 80/2 = 140), centred at the top (185, 180).
		Assert.Equal(new[] { "30 20 100 180", "30 20 270 100", "30 20 185 140", "30 20 185 180" }, Placements());
		// Only the two calls ending in 1 should add the colour-key mask, so two arrays are
		// expected.
		Assert.Equal(2, Regex.Matches(File.ReadAllText(pdf), @"/Mask\[250 255 250 255 250 255\]").Count);
	}

	[Fact]
	public void InvisibleFieldIsNotDrawn() {
		FastPDFGen gen = StartPage("field a 20 250 200 30\nfield b 20 200 200 30\n");
		gen.setPageFieldInvisible("a");
		// Once a is hidden, text and an image sent to it are dropped without error, while b still
		// draws.
		gen.setPageFieldData("a", "hidden");
		gen.setPageFieldImageData("a", Pixels(), 1f, 0, 0);
		gen.setPageFieldData("b", "shown");
		Finish(gen);
		Assert.Equal("shown", Tool("pdftotext", pdf + " -").Trim());
		Assert.Empty(Placements());
	}

	[Fact]
	public void ScriptValueBecomesAJavaScriptWidget() {
		FastPDFGen gen = StartPage("field a 20 250 200 30\n");
		gen.setPageFieldScriptValue("a", "app.alert(1)");
		Finish(gen);
		// Rect is 20 250 220 280, the field's x, y, x + width, y + height; the script's
		// parentheses are backslash-escaped as PDF literal strings need.
		Assert.Contains("/Subtype/Widget/T(a)/Rect[20 250 220 280]/A<</S/JavaScript/JS(app.alert\\(1\\))>>", File.ReadAllText(pdf));
	}

	[Fact]
	public void YenSignReplacesBackslashUntilTurnedOff() {
		FastPDFGen gen = StartPage("field a 20 250 200 30\nfield b 20 200 200 30\n");
		gen.setYenSign(true);
		gen.setPageFieldData("a", @"C:\yen");
		gen.setYenSign(false);
		gen.setPageFieldData("b", @"C:\back");
		Finish(gen);
		// The setting applies per call: a's backslash became a yen sign, b's did not; pdftotext
		// separates the fields with a blank line.
		Assert.Equal("C:\u00A5yen\n\nC:\\back", Tool("pdftotext", pdf + " -").Trim());
	}

	[Fact]
	public void ArrayFieldElementsMoveDownByTheGap() {
		FastPDFGen gen = StartPage("field a 20 250 200 30\n");
		// Replaces a with a[0], a[1] and a[2], so the plain name and a[3] are then rejected.
		gen.makeArrayPageField("a", 3, 40f);
		gen.setPageFieldData("a[0]", "zero");
		gen.setPageFieldData("a[2]", "two");
		Assert.Throws<ArgumentException>(() => gen.setPageFieldData("a", "x"));
		Assert.Throws<ArgumentException>(() => gen.setPageFieldData("a[3]", "x"));
		Finish(gen);
		// a[2] sits 2 × 40 = 80 pt below a[0], compared to one decimal place.
		Assert.Equal(Word("zero")[1] + 80, Word("two")[1], 1);
	}

	[Fact]
	public void LinesAndBoxesAreStroked() {
		FastPDFGen gen = StartPage("");
		gen.drawLine(10, 20, 110, 20, 2, 3, 1, 2, 1);
		gen.drawBox(50, 60, 150, 120, 1, 0, 0, 0, 0);
		Finish(gen);
		string raw = File.ReadAllText(pdf);
		// Expects the 2 pt dashed line, then a 1 pt solid box whose re takes x, y, width 150 - 50
		// = 100 and height 120 - 60 = 60; other lines may fall between.
		Assert.Matches(@"\n2 w\n(.*\n)*\[3 1 2 1\]0 d\n(.*\n)*10 20 m\n110 20 l\nS\n1 w\n\[\]0 d\n50 60 100 60 re\nS\n", raw);
	}
}
