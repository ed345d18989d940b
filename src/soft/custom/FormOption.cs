/*
 * Builds a fixed-size settings dialog whose controls are created as field initializers and placed
 * in InitializeComponent on rows 28 pixels apart. The caller fills it through the set methods,
 * shows it, and reads the values back through the get methods once OK closes it. Each color lives
 * only in its button's BackColor, which the color dialog edits in place, and the skin path lives
 * in the text box, which the file dialog edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.velsatro.soft.custom
{
	/// <summary>
	/// 設定画面
	/// </summary>
	public class FormOption : System.Windows.Forms.Form
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FormOption()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 画面部品の作成
		/// </summary>
		private void InitializeComponent()
		{
			string[] colorNames = {"CPU文字色", "PF文字色", "FR文字色", "グラフ色", "グラフ背景色", "透過色"};
			// 色ボタン (0:CPU 1:PF 2:FR 3:グラフ 4:グラフ背景 5:透過色)
			for(int i = 0; i < colorButtons.Length; i++){
				addLabel(colorNames[i], i);
				colorButtons[i] = new System.Windows.Forms.Button();
				colorButtons[i].Location = new System.Drawing.Point(110, 10 + i * 28);
				colorButtons[i].Size = new System.Drawing.Size(60, 22);
				colorButtons[i].Click += new System.EventHandler(this.colorButton_Click);
				this.Controls.Add(colorButtons[i]);
			}
			// 不透明度
			addLabel("不透明度", 6);
			this.clearValue.Location = new System.Drawing.Point(110, 178);
			this.clearValue.DecimalPlaces = 2;
			this.clearValue.Increment = 0.05M;
			this.clearValue.Maximum = 1;
			// 更新間隔
			addLabel("更新間隔(ms)", 7);
			this.timerValue.Location = new System.Drawing.Point(110, 206);
			this.timerValue.Minimum = 1;
			this.timerValue.Maximum = int.MaxValue;
			// スキン
			this.skin.Location = new System.Drawing.Point(10, 234);
			this.skin.Text = "スキンを使用";
			this.skinFile.Location = new System.Drawing.Point(10, 262);
			this.skinFile.Size = new System.Drawing.Size(200, 19);
			this.skinButton.Location = new System.Drawing.Point(215, 260);
			this.skinButton.Text = "参照...";
			this.skinButton.Click += new System.EventHandler(this.skinButton_Click);
			// OK
			this.okButton.Location = new System.Drawing.Point(215, 295);
			this.okButton.Text = "OK";
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// FormOption
			// 
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(300, 330);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.clearValue,
																		  this.timerValue,
																		  this.skin,
																		  this.skinFile,
																		  this.skinButton,
																		  this.okButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOption";
			this.Text = "設定";
		}

		/// <summary>
		/// 項目名の作成
		/// </summary>
		private void addLabel(string text, int row)
		{
			Label label = new Label();
			// Labels sit 4 pixels lower than the control on the same row, so row 6 gives y=182
			// beside the opacity box at 178.
			label.Location = new Point(10, 14 + row * 28);
			label.Size = new Size(95, 18);
			label.Text = text;
			this.Controls.Add(label);
		}

		/// <summary>
		/// 色の選択
		/// </summary>
		private void colorButton_Click(object sender, System.EventArgs e)
		{
			// The chosen color is written back onto the clicked button, which is where getColor
			// reads it. Cancel leaves the old color.
			Button button = (Button)sender;
			ColorDialog colorDialog = new ColorDialog();
			colorDialog.Color = button.BackColor;
			if(colorDialog.ShowDialog() == DialogResult.OK){
				button.BackColor = colorDialog.Color;
			}
		}

		/// <summary>
		/// スキンファイルの選択
		/// </summary>
		private void skinButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.FileName = skinFile.Text;
			if(openFileDialog.ShowDialog() == DialogResult.OK){
				skinFile.Text = openFileDialog.FileName;
			}
		}

		// 設定値の受け渡し (FormCPU の設定メニューから)
		public void setColor(int index, Color color){ colorButtons[index].BackColor = color; }
		/// <summary>
		/// The index follows the colorNames order, 0 to 5, and any other index throws.
		/// </summary>
		public Color getColor(int index){ return colorButtons[index].BackColor; }
		/// <summary>
		/// clearValue accepts 0 to 1 and timerValue accepts 1 upward, so setting a value outside
		/// those ranges throws ArgumentOutOfRangeException.
		/// </summary>
		public void setClearValue(double value){ clearValue.Value = (decimal)value; }
		public double getClearValue(){ return (double)clearValue.Value; }
		public void setTimerValue(int value){ timerValue.Value = value; }
		public int getTimerValue(){ return (int)timerValue.Value; }
		public void setSkin(bool value){ skin.Checked = value; }
		public bool getSkin(){ return skin.Checked; }
		public void setSkinFile(string value){ skinFile.Text = value; }
		public string getSkinFile(){ return skinFile.Text; }

		private System.Windows.Forms.Button[] colorButtons = new System.Windows.Forms.Button[6];
		private System.Windows.Forms.NumericUpDown clearValue = new System.Windows.Forms.NumericUpDown();
		private System.Windows.Forms.NumericUpDown timerValue = new System.Windows.Forms.NumericUpDown();
		private System.Windows.Forms.CheckBox skin = new System.Windows.Forms.CheckBox();
		private System.Windows.Forms.TextBox skinFile = new System.Windows.Forms.TextBox();
		private System.Windows.Forms.Button skinButton = new System.Windows.Forms.Button();
		private System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
	}
}
