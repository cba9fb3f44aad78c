/*
 * Holds the file and image helpers behind the slideshow build. copyFile and makeDir show a message
 * box and return false instead of throwing. makeImageFileList turns ListView rows into img tags
 * with paths relative to the output folder, and replaceOutHtml splices those tags between the
 * marker comments of the copied HTML.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

namespace MaxImageSlideshowMaker
{
	class MyFileAccess
	{
		/// <summary>
		/// Adds a separator only when one is missing, so callers can append names directly; dn must
		/// be non-empty, because its last character is read.
		/// </summary>
		public static string getDirPath(string dn) {
			if (dn[dn.Length - 1] != Path.DirectorySeparatorChar) {
				dn += Path.DirectorySeparatorChar;
			}
			return dn;
		}
		
		/// <summary>
		/// Recursively mirrors src under dst and overwrites files that share a name. A newly
		/// created dst takes src's attributes; an existing dst keeps its own.
		/// </summary>
		public static void CopyDirectory(string src, string dst)
		{
			if(!Directory.Exists(dst)) {
				Directory.CreateDirectory(dst);
				File.SetAttributes(dst, File.GetAttributes(src));
			}
			dst = getDirPath(dst);
			
			foreach (string file in Directory.GetFiles(src))
				File.Copy(file, dst + Path.GetFileName(file), true);
			
			foreach (string dir in Directory.GetDirectories(src))
				CopyDirectory(dir, dst + Path.GetFileName(dir));
		}
		
		/// <summary>
		/// FileNotFoundException is caught before IOException because it derives from it, which
		/// gives a missing source its own message.
		/// </summary>
		public static bool copyFile(string src, string dst)
		{
			try {
				File.Copy(src, dst, true);
			} catch(System.IO.FileNotFoundException e) {
				MessageBox.Show("コピー元ファイル " + src + " が見つかりませんでした。" + Environment.NewLine + e.ToString(), "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			} catch(System.IO.IOException e) {
				MessageBox.Show("コピー先ファイル " + dst + " が書き込めません。" + Environment.NewLine + "ファイルがロックされている可能性があります。" + Environment.NewLine + e.ToString(), "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			} catch(UnauthorizedAccessException e) {
				MessageBox.Show("必要なアクセス許可がありません。" + e.ToString(), "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			
			return true;
		}
		
		public static bool makeDir(string dir)
		{
			try {
				System.IO.Directory.CreateDirectory(dir);
			} catch(System.IO.IOException e) {
				MessageBox.Show("フォルダが既に存在します。" + e.ToString());
				return false;
			} catch(UnauthorizedAccessException e) {
				MessageBox.Show("必要なアクセス許可がありません。" + e.ToString());
				return false;
			}
			return true;
		}
		
		public static string[] makeImageFileList(ListView listview1, string outdir, bool isImgSize)
		{
			List<string> lst = new List<string>();

			// The trailing separator makes the base Uri a folder, so MakeRelativeUri resolves
			// against it and not its parent; for example, C:\out\ with C:\out\img\a.jpg gives
			// img/a.jpg.
			if (outdir[outdir.Length -1] != Path.DirectorySeparatorChar) {
				outdir += Path.DirectorySeparatorChar;
			}
			Uri baseuri = new Uri(outdir);
			
			foreach(ListViewItem item in listview1.Items) {
				// Subitems 0 to 2 hold the image path, width and height; width and height are
				// written only when isImgSize is set.
				Uri srcuri = new Uri(item.SubItems[0].Text);
				string width = item.SubItems[1].Text;
				string height = item.SubItems[2].Text;
				Uri relativeUri = baseuri.MakeRelativeUri(srcuri);
				string relpath = relativeUri.ToString();
				
				string line = "      <img src=\"" + relpath + "\" alt=\"\" ";
				if(isImgSize) {
					line += "width=\"" + width + "\" height=\"" + height + "\" ";
				}
				line += "/>";
				lst.Add(line);
			}
			return lst.ToArray();
		}
		
		// <!-- image list start -->
		//       (some of lines)
		// <!-- image list end -->
		// ↑ の間の行(some of lines) を lst[] で置き換える。
		// いわゆるインライン展開
		public static void replaceOutHtml(string src, string[] lst)
		{
			bool bBackup = false;			// バックアップをとらない時は false
			bool replaceExec = true;		// 書き換えて良い場合には true (デバッグ用)
			
			if (!File.Exists(src)) return;
			
			// html をバックアップする。元のファイル名に .bak を付けて保存する。
			if(bBackup) {
				string backupFilename = src+".bak";
				File.Copy(src, backupFilename, true);
			}
			
			// srcをオープンして一行ずつ文字列に読み込む。
			StreamReader sr = new StreamReader(src);
			string istr = sr.ReadToEnd();
			sr.Close();
			string[] lines = istr.Split(new string[]{"\r\n"}, StringSplitOptions.None);
			Console.WriteLine("Lines = "+lines.Length.ToString());
			
			// <!-- image list start -->, <!-- image list end --> を見つけて、
			// その間をlst で書き換える。write用の文字列リストを作る
			List<string> write_str = new List<string>();
			bool found_start = false;
			// Both marker lines and everything between them are dropped, and lst is emitted once
			// in place of the start marker. If no end marker follows, every line after the start
			// is dropped.
			foreach(string item in lines) {
				if(found_start) {
					if (item.IndexOf("<!-- image list end -->") >= 0) {
						Console.WriteLine("image list end found.");
						found_start = false;
					}
				} else {
					if (item.IndexOf("<!-- image list start -->") >= 0) {
						Console.WriteLine("image list start found");
						found_start = true;
						foreach(string line in lst) {
							write_str.Add(line);
						}
					} else {
						write_str.Add(item);
					}
				}
			}
			string joinedStr = string.Join("\r\n", write_str.ToArray());
			if(replaceExec) {
				// srcに書き出す
				StreamWriter sw = new StreamWriter(src, false, Encoding.GetEncoding("utf-8"));
				sw.Write(joinedStr);
				sw.Close();
			}
		}
		
		/// <summary>
		/// Scales by the smaller ratio so the image fits inside w by h with its aspect kept,
		/// centred on white; for example, 400×200 into 100×100 uses ratio 0.25 and is drawn 100×50
		/// at (0,25).
		/// </summary>
		public static System.Drawing.Bitmap createThumbnail(System.Drawing.Bitmap img, int w, int h)
		{
			System.Drawing.Bitmap dstImage = new System.Drawing.Bitmap(w, h);

			Graphics g = Graphics.FromImage(dstImage);

			g.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White), 0, 0, w, h);

			float ratioWidth = w / (float)img.Width;
			float ratioHeight = h / (float)img.Height;

			float minRatio = Math.Min(ratioWidth, ratioHeight);

			ratioWidth = img.Width * minRatio;
			ratioHeight = img.Height * minRatio;

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.DrawImage(img, (w - ratioWidth) / 2, (h - ratioHeight) / 2, ratioWidth, ratioHeight);
			g.Dispose();
			return dstImage;
		}
		
		/// <summary>
		/// Compares the name's final characters with each extension, case-sensitively; a name
		/// shorter than three characters makes Substring throw.
		/// </summary>
		public static bool isImageFileType(string filename)
		{
			string[] extlist = { "png", "gif", "jpg", "PNG", "GIF", "JPG"};
			foreach(string ext in extlist) {
				if(ext == filename.Substring(filename.Length-(ext.Length))) return true;
			}
			return false;
		}
	}
}
