/*
 * Shows a window that lists image files with their pixel width and height and previews the
 * selected one as a thumbnail. It hands the template folder, output path, list and size checkbox
 * to MakeSlideshow.makeSlShow. Rows come from the add dialog or from addImageFiles, and the
 * preview reopens each file from the path kept in the first column.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MaxImageSlideshowMaker
{
	class MainForm : Form
	{
		/// <summary>
		/// The tests read and set these fields directly.
		/// </summary>
		internal ListView listView1 = new ListView();
		internal PictureBox pictureBox = new PictureBox();
		internal TextBox templateBox = new TextBox();
		internal TextBox outputBox = new TextBox();
		internal CheckBox checkBox = new CheckBox();
		internal Button makeButton = new Button();
		Button addButton = new Button();
		
		public MainForm()
		{
			Text = "Max Image Slideshow Maker";
			ClientSize = new Size(640, 370);
			
			listView1.View = View.Details;
			listView1.FullRowSelect = true;
			listView1.MultiSelect = false;
			// The column order is path, width, height. addImageFiles fills the sub-items in this
			// order, and the preview reads index 0.
			listView1.Columns.Add("ファイル", 300);
			listView1.Columns.Add("幅", 60);
			listView1.Columns.Add("高さ", 60);
			listView1.SetBounds(10, 10, 450, 240);
			listView1.SelectedIndexChanged += listView1_SelectedIndexChanged;
			
			pictureBox.SetBounds(470, 10, 160, 120);
			
			addButton.Text = "画像を追加...";
			addButton.SetBounds(470, 140, 160, 25);
			addButton.Click += addButton_Click;
			
			// Defaults to a template folder beside the executable, so it does not depend on the
			// working directory.
			templateBox.Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template");
			templateBox.SetBounds(150, 260, 480, 20);
			outputBox.SetBounds(150, 290, 480, 20);
			
			checkBox.Text = "画像サイズを指定する";
			checkBox.SetBounds(10, 320, 200, 24);
			
			makeButton.Text = "スライドショー作成";
			makeButton.SetBounds(470, 320, 160, 30);
			makeButton.Click += makeButton_Click;
			
			Label templateLabel = new Label();
			templateLabel.Text = "テンプレートフォルダ";
			templateLabel.SetBounds(10, 263, 140, 20);
			Label outputLabel = new Label();
			outputLabel.Text = "出力HTMLファイル";
			outputLabel.SetBounds(10, 293, 140, 20);
			
			Controls.AddRange(new Control[]{listView1, pictureBox, addButton, templateLabel, templateBox, outputLabel, outputBox, checkBox, makeButton});
		}
		
		public void addImageFiles(string[] filenames)
		{
			foreach(string fn in filenames) {
				// Files that fail the type check are skipped without notice. A file that passes
				// but cannot be loaded throws, and rows added before it stay.
				if(!MyFileAccess.isImageFileType(fn)) continue;
				using(Image img = Image.FromFile(fn)) {
					// The full path is stored so the preview can reopen the file from here.
					listView1.Items.Add(new ListViewItem(new string[]{Path.GetFullPath(fn), img.Width.ToString(), img.Height.ToString()}));
				}
			}
		}
		
		void addButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Multiselect = true;
			if(ofd.ShowDialog() == DialogResult.OK) {
				addImageFiles(ofd.FileNames);
			}
		}
		
		void makeButton_Click(object sender, EventArgs e)
		{
			MakeSlideshow.makeSlShow(templateBox.Text, outputBox.Text, listView1, checkBox.Checked);
		}
		
		void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Also fires when the selection is cleared, and then the old thumbnail stays.
			if(listView1.SelectedItems.Count == 0) return;
			// The source bitmap is disposed as soon as the thumbnail is made.
			using(Bitmap img = new Bitmap(listView1.SelectedItems[0].SubItems[0].Text)) {
				pictureBox.Image = MyFileAccess.createThumbnail(img, pictureBox.Width, pictureBox.Height);
			}
		}
	}
}
