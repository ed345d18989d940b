/*
 * Exercises FormCPU through its real window. Each test restores custom.exe.config from the test
 * configuration, creates and shows a new form, and disposes it afterwards. Private fields and
 * methods are reached by reflection through Get and Call, and Saved reads values straight from the
 * XML file the form writes. Parallel runs are turned off because every test shares the working
 * directory and that one file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using com.velsatro.soft.custom;
using com.velsatro.util.xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormCPUTests : IDisposable
{
	private FormCPU form;

	public FormCPUTests()
	{
		// ConfigXML は作業フォルダの custom.exe.config を開く。毎回 App.config の内容に戻す
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		// Overwrite is on because a previous test's Close may have saved changed settings into the
		// file.
		File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, "custom.exe.config", true);
		form = new FormCPU();
		form.Show();
	}

	public void Dispose()
	{
		form.Dispose();
	}

	private static object Get(object o, string name)
	{
		// GetField returns null for an unknown name, so a misspelled field fails with
		// NullReferenceException rather than a clear message.
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	private static object Call(object o, string name, params object[] args)
	{
		return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
	}

	private static string Saved(string key)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load("custom.exe.config");
		XmlNode node = doc.SelectSingleNode("//add[@key='" + key + "']/@value");
		// A missing key yields null, which ConfigXmlRewritesOnlyExistingKeys relies on.
		return node == null ? null : node.Value;
	}

	private Bitmap Chart()
	{
		return (Bitmap)((PictureBox)Get(form, "pic")).Image;
	}

	[Fact]
	public void StartRestoresSettingsRecordsMachineNameAndTicks()
	{
		Assert.Equal(new Point(100, 100), form.Location);
		Assert.True(form.TopMost);
		Assert.Equal(Color.FromArgb(-256), Get(form, "cpuColor"));
		Assert.Equal(1000, ((Timer)Get(form, "timer1")).Interval);
		Assert.Equal(Environment.MachineName, Saved("machineName"));

		// Invoking the tick handler directly adds a sample at once instead of waiting a full
		// interval.
		Call(form, "timer1_Tick", null, EventArgs.Empty);
		int cpu = (int)((ArrayList)Get(form, "chartAl"))[0];
		Assert.InRange(cpu, 0, 100);
		Assert.NotNull(Chart());
	}

	[Fact]
	public void CloseSavesSettingsInLoadForms()
	{
		form.Location = new Point(120, 130);
		((MenuItem)Get(form, "menuItem3")).PerformClick();
		form.Opacity = 0.5;
		((Timer)Get(form, "timer1")).Interval = 250;
		// Closing saves the settings, and the menu click above is why form.topmost is stored as
		// False.
		form.Close();

		Assert.Equal("130", Saved("form.top"));
		Assert.Equal("120", Saved("form.left"));
		Assert.Equal("False", Saved("form.topmost"));
		Assert.Equal("-256", Saved("cpu.color"));
		Assert.Equal("-1", Saved("clear.color"));
		Assert.Equal("0.5", Saved("clear.value"));
		Assert.Equal("250", Saved("timer"));
		Assert.Equal("False", Saved("skin"));
		Assert.Equal("", Saved("skin.file"));
	}

	[Fact]
	public void ChartDrawsValuesAndHalfHeightBars()
	{
		Call(form, "drawChart", 7, 2048L, 1000);
		Bitmap expected = new Bitmap(76, 50);
		Graphics g = Graphics.FromImage(expected);
		g.Clear(Color.Black);
		Font font = new Font("Verdana", 10);
		g.DrawString("CPU:007%", font, new SolidBrush(Color.FromArgb(-256)), 0, 0);
		g.DrawString("PF:2048MB", font, new SolidBrush(Color.FromArgb(-16711681)), 0, 15);
		g.DrawString("FR:1000MB", font, new SolidBrush(Color.FromArgb(-65281)), 0, 30);
		// 7% の棒は y=47 から下だけ
		Bitmap drawn = Chart();
		// Bars are half the percentage in height, so 7 gives 3 pixels in rows 47 to 49. Every row
		// above must therefore match the text-only image.
		for(int y = 0; y < 47; y++){
			for(int x = 0; x < 76; x++){
				Assert.Equal(expected.GetPixel(x, y), drawn.GetPixel(x, y));
			}
		}

		// 76 samples fill the 76-pixel width and push out the first sample, so the list stays at
		// 76.
		for(int i = 0; i < 76; i++){
			Call(form, "drawChart", 40, 1L, 1);
		}
		// 差し替えた前の画像は解放済み
		Assert.Throws<ArgumentException>(() => drawn.Width);
		Assert.Equal(76, ((ArrayList)Get(form, "chartAl")).Count);
		// 40% gives a 20-pixel bar in rows 30 to 49, so row 30 is bar-colored and row 29 is black.
		Assert.Equal(-16744448, Chart().GetPixel(75, 30).ToArgb());
		Assert.Equal(Color.Black.ToArgb(), Chart().GetPixel(75, 29).ToArgb());
		// 最も古い 7% は捨てられた
		Assert.Equal(-16744448, Chart().GetPixel(0, 46).ToArgb());
	}

	[Fact]
	public void MenuTogglesAlwaysOnTop()
	{
		MenuItem item = (MenuItem)Get(form, "menuItem3");
		item.PerformClick();
		Assert.False(form.TopMost);
		Assert.False(item.Checked);
		item.PerformClick();
		Assert.True(form.TopMost);
		Assert.True(item.Checked);
	}

	[Fact]
	public void LeftDragMovesWindow()
	{
		Control pic = (Control)Get(form, "pic");
		// Pressing at (10,10) and moving to (15,13) shifts the form by (5,3) from (100,100). Moves
		// with the right button, or after release, change nothing.
		Call(pic, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
		Call(pic, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 15, 13, 0));
		Assert.Equal(new Point(105, 103), form.Location);
		Call(pic, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 30, 30, 0));
		Assert.Equal(new Point(105, 103), form.Location);
		Call(pic, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
		Call(pic, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 30, 0));
		Assert.Equal(new Point(105, 103), form.Location);
	}

	[Fact]
	public void OptionDialogChangesSettings()
	{
		string skinFile = Path.GetFullPath("skin.png");
		new Bitmap(4, 4).Save(skinFile, ImageFormat.Png);
		Timer timer = new Timer();
		// The test relies on the menu opening the dialog modally. This tick runs inside the
		// dialog's message loop, fills the dialog and presses OK, and only then does PerformClick
		// return.
		timer.Tick += delegate {
			timer.Stop();
			FormOption option = (FormOption)Application.OpenForms["FormOption"];
			((Button[])Get(option, "colorButtons"))[3].BackColor = Color.Red;
			((NumericUpDown)Get(option, "clearValue")).Value = 0.5M;
			((NumericUpDown)Get(option, "timerValue")).Value = 250;
			((CheckBox)Get(option, "skin")).Checked = true;
			((TextBox)Get(option, "skinFile")).Text = skinFile;
			((Button)Get(option, "okButton")).PerformClick();
		};
		timer.Start();
		((MenuItem)Get(form, "menuItem2")).PerformClick();

		Assert.Equal(250, ((Timer)Get(form, "timer1")).Interval);
		Assert.Equal(0.5, form.Opacity);
		Assert.NotNull(form.BackgroundImage);
		Call(form, "drawChart", 100, 1L, 1);
		int last = ((ArrayList)Get(form, "chartAl")).Count - 1;
		// Color index 3 sets the bar color, so the newest column's bottom row shows red.
		Assert.Equal(Color.Red.ToArgb(), Chart().GetPixel(last, 49).ToArgb());
	}

	[Fact]
	public void ConfigXmlRewritesOnlyExistingKeys()
	{
		ConfigXML config = new ConfigXML("custom");
		config.SetConfig("timer", "42");
		// SetConfig with a key absent from the file adds nothing to the saved file.
		config.SetConfig("unknown", "1");
		config.Save();
		Assert.Equal("42", Saved("timer"));
		Assert.Null(Saved("unknown"));
	}
}
