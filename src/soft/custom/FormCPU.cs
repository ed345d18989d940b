/*
 * A borderless, always-on-top desktop widget that samples total processor time, committed memory
 * and available memory on timer1 and draws them as a scrolling bar chart with text into the
 * picture box. The constructor writes the current machine name into custom.exe.config before
 * InitializeComponent reads machineName to target the three counters. Form1_Load restores
 * position, colours, opacity, interval and skin from the config; the settings dialog changes them
 * while running; FormCPU_Closed writes them back. Dragging the picture box moves the whole window,
 * and timer2 re-raises it while TopMost is set.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using com.velsatro.util.xml;

namespace com.velsatro.soft.custom
{
	/// <summary>
	/// FormCPU
	/// </summary>
	public partial class FormCPU : System.Windows.Forms.Form
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FormCPU()
		{
			// マシン名の記録
			ConfigXML config = new ConfigXML (exeName);
			// The config save happens before InitializeComponent, which reads machineName through
			// AppSettingsReader for each counter.
			config.SetConfig ("machineName",Environment.MachineName);
			config.Save ();

			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			// xmlファイルより設定内容を読み込む
			AppSettingsReader settingsReader = new AppSettingsReader();

			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormCPU));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.performanceCounter1 = new System.Diagnostics.PerformanceCounter();
			this.performanceCounter2 = new System.Diagnostics.PerformanceCounter();
			this.performanceCounter3 = new System.Diagnostics.PerformanceCounter();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.pic = new System.Windows.Forms.PictureBox();
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter3)).BeginInit();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// performanceCounter1
			// 
			this.performanceCounter1.CategoryName = "Processor";
			this.performanceCounter1.CounterName = "% Processor Time";
			this.performanceCounter1.InstanceName = "_Total";
			this.performanceCounter1.MachineName = (string)settingsReader.GetValue("machineName", typeof(String));
			// 
			// performanceCounter2
			// 
			this.performanceCounter2.CategoryName = "Memory";
			this.performanceCounter2.CounterName = "Committed Bytes";
			this.performanceCounter2.MachineName = (string)settingsReader.GetValue("machineName", typeof(String));
			// 
			// performanceCounter3
			// 
			this.performanceCounter3.CategoryName = "Memory";
			this.performanceCounter3.CounterName = "Available MBytes";
			this.performanceCounter3.MachineName = (string)settingsReader.GetValue("machineName", typeof(String));
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItem1,
																						  this.menuItem2,
																						  this.menuItem3});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "Exit";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "設定...";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Checked = true;
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "常に手前に表示";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// pic
			// 
			this.pic.Location = new System.Drawing.Point(112, 125);
			this.pic.Name = "pic";
			this.pic.Size = new System.Drawing.Size(76, 50);
			this.pic.TabIndex = 7;
			this.pic.TabStop = false;
			this.pic.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pic_MouseUp);
			this.pic.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pic_MouseMove);
			this.pic.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pic_MouseDown);
			// 
			// timer2
			// 
			this.timer2.Enabled = true;
			this.timer2.Interval = 10000;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// FormCPU
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(300, 300);
			this.ContextMenu = this.contextMenu1;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.pic});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCPU";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "custom-d";
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.White;
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.FormCPU_Closed);
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter3)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FormCPU());
		}

		/// <summary>
		/// timer1_Tick
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			try{
				// CPU使用率の取得
				int cpuValue = (int)performanceCounter1.NextValue ();
				// Committed Bytes arrives in bytes and is truncated to whole megabytes, e.g.
				// 2147483648 / 1024 / 1024 = 2048.
				long mem1Value = (long)performanceCounter2.NextValue();
				mem1Value = mem1Value / 1024 / 1024;
				// Available MBytes is already in megabytes, so it needs no scaling.
				int mem2Value = (int)performanceCounter3.NextValue();

				drawChart(cpuValue, mem1Value, mem2Value);
			}catch(ArgumentException ae){
				// An ArgumentException from a counter or from drawing shows the full exception
				// text and then ends the application.
				MessageBox.Show(ae.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Application.Exit();
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close ();
			Application.Exit ();
		}

		/// <summary>
		/// 設定
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			// The dialog is loaded with the current values, shown modally, and its values are
			// copied back once it closes, without checking how it was closed.
			FormOption formOption = new FormOption ();
			formOption.setColor (0,cpuColor);
			formOption.setColor (1,pfColor);
			formOption.setColor (2,frColor);
			formOption.setColor (3,barColor);
			formOption.setColor (4,backColor);
			formOption.setColor (5,TransparencyKey);
			formOption.setClearValue (Opacity);
			formOption.setTimerValue (timer1.Interval);
			formOption.setSkin (skin);
			formOption.setSkinFile (skinFile);
			formOption.ShowDialog();
			
			cpuColor = formOption.getColor(0);
			pfColor= formOption.getColor(1);
			frColor= formOption.getColor(2);
			barColor= formOption.getColor(3);
			backColor= formOption.getColor(4);
			// Colour slot 5 sets both BackColor and TransparencyKey, so the form background
			// becomes see-through.
			BackColor= formOption.getColor(5);
			TransparencyKey= formOption.getColor(5);
			Opacity = formOption.getClearValue();
			timer1.Interval = formOption.getTimerValue();
			skin = formOption.getSkin();
			skinFile = formOption.getSkinFile();

			// スキンイメージをセット (前の画像は差し替えてから解放する)
			Image oldSkin = BackgroundImage;
			if(skin){
				BackgroundImage = Image.FromFile(skinFile);
			}else{
				BackgroundImage = null;
			}
			if(oldSkin != null){
				oldSkin.Dispose();
			}
		}

		/// <summary>
		/// チャートの描画
		/// </summary>
		private void drawChart(int cpuValue, long mem1Value, int mem2Value){
			Point point = new Point();
			Point point2 = new Point();

			// 描画幅分のデータだけ表示する
			if(chartAl.Count >= yoko){
				chartAl.RemoveAt(0);
			}
			chartAl.Add(cpuValue);

			// 描画エリアの作成
			bitmap = new Bitmap(yoko,tate);
			// グラフィックオブジェクト作成
			Graphics g = Graphics.FromImage(bitmap);
			SolidBrush backBrush = new SolidBrush(backColor);
			g.FillRectangle(backBrush,0,0,bitmap.Width,bitmap.Height);
			backBrush.Dispose();

			// ペンの作成
			Pen pen = new Pen(barColor ,1.0f);
			int xpoint = 0;
			IEnumerator ie = chartAl.GetEnumerator();
			while(ie.MoveNext()){
				point.X=xpoint;
				// The bar height is half the CPU percent, so 100% fills all 50 pixels. At 40%, Y =
				// 50 - 20 = 30, and the line runs from 30 down to 50.
				point.Y=tate - (int)ie.Current/2;
				point2.X=xpoint;
				point2.Y=tate;
				g.DrawLine(pen, point, point2);
				xpoint = xpoint + 1;
			}
			pen.Dispose();

			// CPU値の表示
			Font font = new Font("Verdana", 10);
			SolidBrush brush = new SolidBrush(cpuColor);
			String value = cpuValue.ToString();
			// This zero-pads to three digits, so 7 becomes "007" and is shown as "CPU:007%".
			while(value.Length < 3){
				value = "0" + value;
			}
			value = "CPU:" + value + "%";
			PointF point3 = new PointF(0,0);

			// 描画
			g.DrawString(value, font,brush,point3);

			// PF値の表示
			brush.Dispose();
			brush = new SolidBrush(pfColor);
			value = "PF:" + mem1Value.ToString() + "MB";
			// The three text rows sit 15 pixels apart, at y = 0, 15 and 30.
			point3 = new PointF(0,15);

			// 描画
			g.DrawString(value, font,brush,point3);

			// FR値の表示
			brush.Dispose();
			brush = new SolidBrush(frColor);
			value = "FR:" + mem2Value.ToString() + "MB";
			point3 = new PointF(0,30);

			// 描画
			g.DrawString(value, font,brush,point3);
			brush.Dispose();
			font.Dispose();
			g.Dispose();

			// 描画域のサイズを設定
			pic.SizeMode = PictureBoxSizeMode.AutoSize;
			// The picture box is sized to match the 76x50 bitmap.
			pic.ClientSize = new Size(yoko,tate);
			// 前の画像は差し替えてから解放する
			Image oldImage = pic.Image;
			pic.Image = bitmap;
			if(oldImage != null){
				oldImage.Dispose();
			}
		}

		/// <summary>
		/// pic_MouseDown
		/// </summary>
		private void pic_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// 押した位置を記録
			mouseDownPoint = new Point(e.X, e.Y);
			// The press point is relative to the picture box and is used as the drag anchor.
			mouseIsDown = true;
		}

		/// <summary>
		/// pic_MouseUp
		/// </summary>
		private void pic_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouseIsDown = false;
		}

		/// <summary>
		/// pic_MouseMove
		/// </summary>
		private void pic_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(mouseIsDown && e.Button == MouseButtons.Left){
				// Shifting the window by the cursor's offset from the anchor keeps the grabbed
				// point under the cursor. Because pic moves with the form, the next offset is
				// again measured from the anchor.
				Left = Left + (e.X-mouseDownPoint.X);
				Top = Top + (e.Y-mouseDownPoint.Y);
			}
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		private void FormCPU_Closed(object sender, System.EventArgs e)
		{
			// SetConfig only updates add entries already present in appSettings, so a key missing
			// from the file is not saved. Colours are stored as ARGB integers.
			ConfigXML config = new ConfigXML (exeName);
			config.SetConfig ("form.top",Top.ToString());
			config.SetConfig ("form.left",Left.ToString());
			config.SetConfig ("form.topmost",TopMost.ToString());
			config.SetConfig ("cpu.color",cpuColor.ToArgb().ToString());
			config.SetConfig ("pf.color",pfColor.ToArgb().ToString());
			config.SetConfig ("fr.color",frColor.ToArgb().ToString());
			config.SetConfig ("bar.color",barColor.ToArgb().ToString());
			config.SetConfig ("bar.back",backColor.ToArgb().ToString());
			config.SetConfig ("clear.color",TransparencyKey.ToArgb().ToString());
			config.SetConfig ("clear.value",Opacity.ToString());
			config.SetConfig ("timer",timer1.Interval.ToString());
			config.SetConfig ("skin",skin.ToString());
			config.SetConfig ("skin.file",skinFile);
			config.Save ();
		}

		/// <summary>
		/// ロード
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			// 配置
			Top = int.Parse(ConfigXML.GetConfig("form.top"));
			// int.Parse and Boolean.Parse throw if a key is missing or malformed, so every key
			// must already hold a valid value.
			Left = int.Parse(ConfigXML.GetConfig("form.left"));
			TopMost = Boolean.Parse(ConfigXML.GetConfig("form.topmost"));
			menuItem3.Checked = TopMost;

			cpuColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("cpu.color")));
			pfColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("pf.color")));
			frColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("fr.color")));
			barColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("bar.color")));
			backColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("bar.back")));
			// The stored clear.color value becomes both the background and the transparency key,
			// matching how the settings dialog applies slot 5.
			BackColor = Color.FromArgb(int.Parse(ConfigXML.GetConfig("clear.color")));
			TransparencyKey = Color.FromArgb(int.Parse(ConfigXML.GetConfig("clear.color")));
			Opacity = Double.Parse(ConfigXML.GetConfig("clear.value"));
			timer1.Interval = int.Parse(ConfigXML.GetConfig("timer"));
			skin = Boolean.Parse(ConfigXML.GetConfig("skin"));
			skinFile = ConfigXML.GetConfig("skin.file");

			// スキンイメージをセット
			if(skin){
				// With skin on, skinFile must point to a readable image, or Image.FromFile throws
				// here during load.
				BackgroundImage = Image.FromFile(skinFile);
			}
		}

		/// <summary>
		/// 最前面に表示
		/// </summary>
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// This toggles TopMost and keeps the menu check mark in step with it.
			if(menuItem3.Checked){
				TopMost = false;
				menuItem3.Checked = false;
			}else{
				TopMost = true;
				menuItem3.Checked = true;
			}
		}

		/// <summary>
		/// timer2_Tick
		/// </summary>
		private void timer2_Tick(object sender, System.EventArgs e)
		{
			// 最前面で表示
			if(TopMost){
				// Every 10 seconds the window is raised again while TopMost is set.
				BringToFront ();
			}
		}

		private System.Windows.Forms.Timer timer1;
		private System.Diagnostics.PerformanceCounter performanceCounter1;
		private System.Diagnostics.PerformanceCounter performanceCounter2;
		private System.Diagnostics.PerformanceCounter performanceCounter3;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pic;
		// 画像
		private Bitmap bitmap;
		/// <summary>
		/// Holds boxed int CPU samples, which are cast back to int when drawing.
		/// </summary>
		private ArrayList chartAl= new ArrayList();
		/// <summary>
		/// tate is the chart height and yoko the width in pixels; they match the picture box's
		/// designed 76x50 size.
		/// </summary>
		private static int tate = 50;
		private static int yoko = 76;
		// アプリケーション名
		private static string exeName = "custom";
		private System.Drawing.Color cpuColor;
		private System.Drawing.Color pfColor;
		private System.Drawing.Color frColor;
		private System.Drawing.Color barColor;
		private System.Drawing.Color backColor;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Drawing.Point mouseDownPoint;
		/// <summary>
		/// Set by MouseDown and cleared by MouseUp, so MouseMove only drags while the button is
		/// held down over the picture box.
		/// </summary>
		private bool mouseIsDown = false;
		private bool skin;
		private System.Windows.Forms.Timer timer2;
		private string skinFile;
	}
}
