/*
 * These xUnit tests drive Form1 through reflection, reading its private fields by name. RunMain
 * starts the assembly's entry point and hooks Application.Idle once, so each check runs after the
 * form is shown and inside its message loop. Keys reach the form through a child control's key
 * processing. The tests cover the initial black picture, closing by button and during a trial, ten
 * trials answered with J, which keys end a trial, and the median helper.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Xunit;

namespace SimpleRT
{
	public class Form1Tests
	{
		static object Get(Form1 f, string name)
		{
			return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
		}

		// Program.Main を動かし、表示後の最初の Idle で atIdle を呼ぶ (終わればフォームを閉じる)
		static void RunMain(Action<Form1> atIdle)
		{
			EventHandler idle = null;
			idle = delegate
			{
				// Unhook first so the handler runs once, even if atIdle pumps messages and raises
				// further Idle events.
				Application.Idle -= idle;
				Form1 form = (Form1)Application.OpenForms[0];
				atIdle(form);
				// atIdle may already have closed the form. Closing the main form ends
				// Application.Run, so Invoke returns.
				if(!form.IsDisposed) form.Close();
			};
			Application.Idle += idle;
			typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
		}

		// フォーム自身のキー処理 (KeyPreview 経由) にキーを送る
		static void Press(Form1 f, Keys key)
		{
			Control c = (Control)Get(f, "buttonClose");
			// 0x100 is WM_KEYDOWN and wParam carries the key code, as a real key press would.
			Message m = Message.Create(c.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
			typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { m });
		}

		static bool AnyNonBlack(Image image)
		{
			Bitmap bmp = (Bitmap)image;
			for(int x = 0; x < bmp.Width; x++)
				for(int y = 0; y < bmp.Height; y++)
					if(bmp.GetPixel(x, y).ToArgb() != Color.Black.ToArgb()) return true;
			return false;
		}

		[Fact]
		public void StartShowsBlackBoxAndEnabledStartButton()
		{
			Size size = Size.Empty, boxSize = Size.Empty;
			bool nonBlack = true, goEnabled = false;
			RunMain(f =>
			{
				PictureBox box = (PictureBox)Get(f, "pictureBox1");
				boxSize = box.Size;
				size = box.Image.Size;
				nonBlack = AnyNonBlack(box.Image);
				goEnabled = ((Button)Get(f, "buttonGO")).Enabled;
			});
			Assert.Equal(boxSize, size);
			Assert.False(nonBlack);
			Assert.True(goEnabled);
		}

		[Fact]
		public void CloseButtonClosesFormAndEndsMain()
		{
			bool closedByButton = false;
			RunMain(f =>
			{
				((Button)Get(f, "buttonClose")).PerformClick();
				closedByButton = f.IsDisposed;
			});
			Assert.True(closedByButton);
			Assert.Empty(Application.OpenForms);
		}

		[Fact]
		public void CloseDuringTrialEndsMain()
		{
			// Main runs on its own STA background thread so that a loop that never ends fails the
			// Join timeout instead of hanging the test run.
			Thread main = new Thread(() => RunMain(f =>
			{
				PictureBox box = (PictureBox)Get(f, "pictureBox1");
				Image stimulus = ((PictureBox)Get(f, "pictureBoxBG")).Image;
				Timer timer = new Timer();
				timer.Interval = 50;
				timer.Tick += delegate
				{
					// Poll until pictureBox1 shows pictureBoxBG's image, meaning a trial's
					// stimulus is up, then close mid-trial.
					if(box.Image != stimulus) return;
					timer.Stop();
					((Button)Get(f, "buttonClose")).PerformClick();
				};
				timer.Start();
				((Button)Get(f, "buttonGO")).PerformClick();
			}));
			main.IsBackground = true;
			main.SetApartmentState(ApartmentState.STA);
			main.Start();
			Assert.True(main.Join(10000));
		}

		[Fact]
		public void MeasureRunsTenTrialsAndDrawsMedian()
		{
			string title = null;
			bool goEnabled = true, drawn = false;
			RunMain(f =>
			{
				Timer timer = new Timer();
				timer.Interval = 50;
				// The assertions expect PerformClick to return only after all ten trials, with
				// this Tick answering J every 50 ms meanwhile.
				timer.Tick += delegate { Press(f, Keys.J); };
				timer.Start();
				((Button)Get(f, "buttonGO")).PerformClick();
				timer.Stop();
				title = f.Text;
				goEnabled = ((Button)Get(f, "buttonGO")).Enabled;
				drawn = AnyNonBlack(((PictureBox)Get(f, "pictureBox1")).Image);
			});
			Assert.Equal("10/10", title);
			Assert.False(goEnabled);
			Assert.True(drawn);
		}

		[Fact]
		public void OnlyJEndsTrial()
		{
			using(Form1 f = new Form1())
			{
				f.Show();
				// Reset ckRes to 0 so the test can see which key changes it.
				typeof(Form1).GetField("ckRes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, 0);
				Press(f, Keys.K);
				Assert.Equal(0, Get(f, "ckRes"));
				Press(f, Keys.J);
				Assert.Equal(1, Get(f, "ckRes"));
			}
		}

		/// <summary>
		/// This signature matches calcMedian, so CreateDelegate can bind the private method by name
		/// on f.
		/// </summary>
		unsafe delegate double Median(double* x, int n);

		/// <summary>
		/// Sorted, {300,100,200} gives 100,200,300, whose middle is 200. {400,100,300,200} gives
		/// 100,200,300,400, and (200+300)/2 is 250.
		/// </summary>
		[Theory]
		[InlineData(new double[] { 300, 100, 200 }, 200)]
		[InlineData(new double[] { 400, 100, 300, 200 }, 250)]
		public unsafe void CalcMedianTakesMiddleOrMeanOfMiddleTwo(double[] times, double median)
		{
			using(Form1 f = new Form1())
			fixed(double* x = times)
			{
				// The fixed block pins times, so x stays valid during the call.
				Median calc = (Median)Delegate.CreateDelegate(typeof(Median), f, "calcMedian");
				Assert.Equal(median, calc(x, times.Length));
			}
		}
	}
}
