/*
 * Builds an HTML slideshow from a template folder and the images listed in a ListView. It first
 * checks that there are images, that the template folder exists, and that the output folder exists
 * or may be created. It then copies the template's lib folder and template.html next to the output
 * file and rewrites the copied HTML's image block through MyFileAccess. Last, it offers to open
 * the output folder.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MaxImageSlideshowMaker
{
	class MakeSlideshow
	{
		public static void makeSlShow(string templdir, string outhtml, ListView listview1, bool isImgSize)
		{
			// outdir is the folder that holds outhtml; the lib copy goes there, and image paths
			// are made relative to it.
			string outdir = Path.GetDirectoryName(outhtml);
			
			if (listview1.Items.Count == 0) {
				MessageBox.Show("画像ファイルが1つも指定されていません。");
				return;
			}
			if (!Directory.Exists(templdir)) {
				MessageBox.Show("テンプレート " + templdir + " が見つかりません。" + Environment.NewLine + "処理を中止します。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			if (!Directory.Exists(outdir)) {
				DialogResult dr = MessageBox.Show("フォルダ " + outdir + " は存在しません。" + Environment.NewLine + "作成しますか？", "問い合わせ", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if(dr != DialogResult.Yes) {
					MessageBox.Show("処理を中止します。");
					return;
				}
				if(!MyFileAccess.makeDir(outdir)) return;
			}
			
			// Checked again after the create step; if the folder is still missing, the run ends.
			if (!Directory.Exists(outdir)) {
				MessageBox.Show(outdir + " は存在しません。"+Environment.NewLine+"不明なエラーが発生しました。");
				return;
			}
			
			string libdir = templdir + Path.DirectorySeparatorChar + "lib";
			string dstlibdir = outdir + Path.DirectorySeparatorChar + "lib";
			
			MyFileAccess.CopyDirectory(libdir, dstlibdir);
			
			string srchtml = templdir + Path.DirectorySeparatorChar + "template.html";
			MyFileAccess.copyFile(srchtml, outhtml);
			
			// The copied HTML is rewritten in place, so its marked image block becomes one img tag
			// per ListView row.
			MyFileAccess.replaceOutHtml(outhtml ,MyFileAccess.makeImageFileList(listview1, outdir, isImgSize));
			
			DialogResult res = MessageBox.Show("スライドショーに必要なファイルをコピーしました。"+Environment.NewLine+"保存先フォルダを開きますか？", "処理成功", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if(res == DialogResult.Yes) {
				// On Unix the folder is passed to xdg-open; elsewhere the path with a trailing
				// separator goes straight to Process.Start.
				if (Environment.OSVersion.Platform == PlatformID.Unix) {
					// mono の Process.Start はフォルダを開けないため、xdg-open に渡す。
					System.Diagnostics.Process.Start("xdg-open", "\"" + MyFileAccess.getDirPath(outdir) + "\"");
				} else {
					System.Diagnostics.Process.Start(MyFileAccess.getDirPath(outdir));
				}
			}
		}
	}
}
