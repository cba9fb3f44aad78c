/*
 * Drives MainForm through its internal controls, using red test images written to a per-test temp
 * folder that is deleted on Dispose. Message boxes raised by makeButton are answered by clickWith,
 * and the tests assert how many appeared. Output HTML is compared with the template after its
 * image block is replaced. Opening the output folder is checked through a fake xdg-open placed
 * first on PATH.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MaxImageSlideshowMaker;
using Xunit;

// WinForms の試験はすべてこのクラスに置く (xunit はクラスを並列に走らせる)。
public class MainFormTests : IDisposable
{
	/// <summary>
	/// xunit makes a new instance for each test, so each test gets its own folder.
	/// </summary>
	string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	public void Dispose()
	{
		if(Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	string makeImage(string name, int w, int h)
	{
		string fn = Path.Combine(dir, name);
		// Creates subfolders for nested names such as "sub/b.gif".
		Directory.CreateDirectory(Path.GetDirectoryName(fn));
		using(Bitmap bmp = new Bitmap(w, h)) {
			using(Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
			bmp.Save(fn);
		}
		return fn;
	}

	// 表示されたメッセージボックスに answers を順に答え、答えた数を返す。
	static int clickWith(Button button, params DialogResult[] answers)
	{
		Queue<DialogResult> queue = new Queue<DialogResult>(answers);
		HashSet<Form> answered = new HashSet<Form>();
		int count = 0;
		// The WinForms timer ticks on the UI thread inside the modal loop that PerformClick
		// enters. It is disposed when the click returns, so later dialogs are not counted. With
		// answers Yes, No, the first dialog gets Yes, the second No, and any third OK.
		using(Timer timer = new Timer()) {
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach(Form f in Application.OpenForms.Cast<Form>().ToList()) {
					// A closed form can still be listed on the next tick, so the set keeps each
					// dialog from being counted twice.
					if(f.Modal && answered.Add(f)) {
						count++;
						f.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
					}
				}
			};
			timer.Start();
			button.PerformClick();
		}
		return count;
	}

	[Fact]
	public void addImageFilesListsImagesWithTheirSize()
	{
		MainForm form = new MainForm();
		string a = makeImage("a.png", 40, 30);
		string b = makeImage("sub/b.gif", 7, 9);
		File.WriteAllText(Path.Combine(dir, "c.txt"), "");
		// c.txt is filtered out, so two rows are expected.
		form.addImageFiles(new string[]{a, b, Path.Combine(dir, "c.txt")});
		Assert.Equal(2, form.listView1.Items.Count);
		Assert.Equal(new string[]{a, "40", "30"}, rowOf(form.listView1.Items[0]));
		Assert.Equal(new string[]{b, "7", "9"}, rowOf(form.listView1.Items[1]));
	}

	[Fact]
	public void makeButtonWritesTheSlideshow()
	{
		MainForm form = new MainForm();
		form.Show();
		form.addImageFiles(new string[]{makeImage("img/a.png", 40, 30), makeImage("img/sub/b.png", 7, 9)});
		string outhtml = Path.Combine(dir, "out", "show.html");
		form.outputBox.Text = outhtml;
		// On the first run, with the out folder absent, two dialogs appear and are answered Yes
		// then No.
		Assert.Equal(2, clickWith(form.makeButton, DialogResult.Yes, DialogResult.No));
		string template = File.ReadAllText(Path.Combine(form.templateBox.Text, "template.html"));
		// The template uses \r\n line ends. The block between the markers becomes one img line per
		// image, relative to out/, hence "../img/a.png".
		string block = "<!-- image list start -->\r\n      <img src=\"sample.png\" alt=\"\" />\r\n<!-- image list end -->";
		Assert.Contains(block, template);
		Assert.Equal(template.Replace(block, "      <img src=\"../img/a.png\" alt=\"\" />\r\n      <img src=\"../img/sub/b.png\" alt=\"\" />"), File.ReadAllText(outhtml));
		// A lib folder is expected beside the HTML file.
		Assert.True(File.Exists(Path.Combine(dir, "out", "lib", "slideshow.js")));

		// 今度はフォルダがあり、「保存先フォルダを開きますか？」に Yes: PATH の先頭に置いた xdg-open が呼ばれる。
		string opened = Path.Combine(dir, "opened");
		// The script writes its first argument to the opened file.
		File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
		System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
		string path = Environment.GetEnvironmentVariable("PATH");
		// The colon separator and the chmod call assume a Unix host.
		Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
		form.checkBox.Checked = true;
		Assert.Equal(1, clickWith(form.makeButton, DialogResult.Yes));
		Environment.SetEnvironmentVariable("PATH", path);
		// With the checkbox on, width and height come from the list columns.
		Assert.Contains("      <img src=\"../img/sub/b.png\" alt=\"\" width=\"7\" height=\"9\" />", File.ReadAllText(outhtml));
		// xdg-open runs asynchronously, so this polls up to 50 × 100 ms = 5 s.
		for(int i = 0; i < 50 && !File.Exists(opened); i++) System.Threading.Thread.Sleep(100);
		// The folder path has a trailing slash; echo adds the newline.
		Assert.Equal(Path.Combine(dir, "out") + "/\n", File.ReadAllText(opened));
	}

	[Fact]
	public void makeButtonWritesNothingOnError()
	{
		MainForm form = new MainForm();
		form.Show();
		form.outputBox.Text = Path.Combine(dir, "out", "show.html");
		// An empty list yields one dialog and no output.
		Assert.Equal(1, clickWith(form.makeButton));
		form.addImageFiles(new string[]{makeImage("a.png", 4, 3)});
		string templdir = form.templateBox.Text;
		form.templateBox.Text = Path.Combine(dir, "none");
		// A missing template folder yields one dialog.
		Assert.Equal(1, clickWith(form.makeButton));
		form.templateBox.Text = templdir;
		// Answering No to the first of two dialogs leaves the out folder uncreated.
		Assert.Equal(2, clickWith(form.makeButton, DialogResult.No));
		Assert.False(Directory.Exists(Path.Combine(dir, "out")));
	}

	[Fact]
	public void selectingARowShowsItsThumbnail()
	{
		MainForm form = new MainForm();
		form.Show();
		form.addImageFiles(new string[]{makeImage("wide.png", 320, 60)});
		form.listView1.Items[0].Selected = true;
		Bitmap thumb = (Bitmap)form.pictureBox.Image;
		// A 320×60 image scaled by 160/320 = 0.5 becomes 160×30, centred in 120 rows. So y=60 is
		// red, and y=5 and y=114 are white margin.
		Assert.Equal(form.pictureBox.Size, thumb.Size);
		Assert.Equal(Color.White.ToArgb(), thumb.GetPixel(80, 5).ToArgb());
		Assert.Equal(Color.Red.ToArgb(), thumb.GetPixel(80, 60).ToArgb());
		Assert.Equal(Color.White.ToArgb(), thumb.GetPixel(80, 114).ToArgb());
	}

	static string[] rowOf(ListViewItem item)
	{
		// Returns path, width and height as shown in the row.
		return new string[]{item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text};
	}
}
