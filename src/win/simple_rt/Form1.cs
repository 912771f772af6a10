/*
 * Measures simple reaction time over ten trials in a Windows Forms window. Load builds three
 * same-sized bitmaps (black, a white J on black, and black again) and a native buffer of n
 * doubles. The GO click runs every trial inside the handler. Each trial waits a random delay while
 * pumping messages with DoEvents, shows the J bitmap, and spins until KeyDown sets ckRes to 1.
 * Each elapsed tick count is stored in rt, and the median is then drawn in milliseconds. Dispose
 * frees rt.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SimpleRT
{
	/// <summary>
	/// Form = 反応速度計測プログラム
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button buttonGO;
		private System.Windows.Forms.Button buttonClose;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// ckRes is 1 when no response is awaited; the trial loop sets it to 0 and KeyDown sets it
		/// back to 1.
		/// </summary>
		int w,h,n,ckRes;
		Graphics g;
		PictureBox pictureBoxBG;
		PictureBox pictureBoxBlk;
		/// <summary>
		/// Unmanaged array of n reaction times in ms, allocated in Form1_Load and freed in Dispose.
		/// </summary>
		unsafe double *rt;
		public Form1()
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
		}
		#region アプリケーション空間で使用している資源をすべてクリーンアップします。
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		void DisposeComponents()
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		protected unsafe override void Dispose(bool disposing)
		{
			Marshal.FreeHGlobal((IntPtr)rt);
			rt=null;
			if(disposing)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion
		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		unsafe void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.buttonGO = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(29, 6);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(227, 218);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// buttonGO
			// 
			this.buttonGO.Location = new System.Drawing.Point(56, 230);
			this.buttonGO.Name = "buttonGO";
			this.buttonGO.Size = new System.Drawing.Size(75, 23);
			this.buttonGO.TabIndex = 1;
			this.buttonGO.Text = "開 始";
			this.buttonGO.UseVisualStyleBackColor = true;
			this.buttonGO.Click += new System.EventHandler(this.buttonGO_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new System.Drawing.Point(156, 230);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "閉じる";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(282, 263);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonGO);
			this.Controls.Add(this.pictureBox1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		double uni()
		{
			// rand yields 0..32767, so the result lies strictly between 0 and 1, from 1/32769 to
			// 32768/32769.
			return (W32.rand()+1.0)/(32767.0+2.0);
		}
		unsafe double calcMedian(double *x,int n)
		{
			int i,j;

			// Selection sort in place, which reorders the caller's array; with n=10 the result is
			// the mean of sorted x[4] and x[5].
			for(i=0;i<n-1;i++){
				j=i;
				for(int ii=i+1;ii<n ;ii++){
					if(x[j]>x[ii])j=ii;
				}
				if(i<j){
					double tmp=x[i];
					x[i]=x[j];
					x[j]=tmp;
				}
			}
			double d;
			if(n%2==1){
				d=x[n/2];
			}else{
				d=(x[n/2-1]+x[n/2])/2.0;
			}
			return d;
		}
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		unsafe private void Form1_Load(object sender, System.EventArgs e)
		{
			w=pictureBox1.Width;
			h=pictureBox1.Height;
			pictureBox1.Image=new Bitmap(w,h);
			g=Graphics.FromImage(pictureBox1.Image);
			Brush blkBrush=new SolidBrush(Color.Black);
			g.FillRectangle(blkBrush, 0, 0, w, h);

			pictureBoxBG=new PictureBox();
			pictureBoxBG.Width =w;
			pictureBoxBG.Height=h;
			pictureBoxBG.Image=new Bitmap(w,h);
			Graphics g_bg=Graphics.FromImage(pictureBoxBG.Image);
			g_bg.FillRectangle(blkBrush, 0, 0, w, h);
			Font f=new Font("ＭＳ ゴシック",(int)(h*0.8),GraphicsUnit.Pixel);
			Brush b=new SolidBrush(Color.White);
			SizeF size=g_bg.MeasureString("J",f);
			g_bg.DrawString("J",f,b,(int)((w-size.Width)/2.0),(int)((h-size.Height)/1.0));
			g_bg.Dispose();
			f.Dispose();
			b.Dispose();

			pictureBoxBlk=new PictureBox();
			pictureBoxBlk.Width =w;
			pictureBoxBlk.Height=h;
			pictureBoxBlk.Image=new Bitmap(w,h);
			g_bg=Graphics.FromImage(pictureBoxBlk.Image);
			g_bg.FillRectangle(blkBrush, 0, 0, w, h);
			g_bg.Dispose();
			g.Dispose();
			blkBrush.Dispose();

			n=10;
			rt=(double *)Marshal.AllocHGlobal(n*sizeof(double)).ToPointer();
			ckRes=1;
			// Lets the form's KeyDown see keys even while a button has focus.
			KeyPreview=true;
		}
		unsafe private void buttonGO_Click(object sender, System.EventArgs e)
		{
			buttonGO.Enabled=false;
			for(int i=0;i<n ;i++){
				Text=(i+1).ToString()+"/"+n.ToString();
				double c=W32.GetTickCount();
				// Deadline 1000 to 4000 ms ahead; for example, uni()=0.5 waits 2500 ms.
				double t=(c+1000.0+uni()*3000.0);
				double tick;
				do{
					tick=W32.GetTickCount();
					System.Windows.Forms.Application.DoEvents();
				}while(tick<t);
				pictureBox1.Image=pictureBoxBG.Image;
				c=W32.GetTickCount();
				// Resetting only after the stimulus appears discards presses made during the wait.
				ckRes=0;
				while(ckRes!=1){
					t=W32.GetTickCount(); 
					System.Windows.Forms.Application.DoEvents();
					// Closing the form inside DoEvents disposes it and frees rt, so stop before
					// writing to rt.
					if(IsDisposed) return;
				}
				// t holds the last tick polled before the key press was seen.
				rt[i]=t-c;
				pictureBox1.Image=pictureBoxBlk.Image;
				System.Windows.Forms.Application.DoEvents();
			}
			if(IsDisposed) return;
			double result=calcMedian(rt,n);
			pictureBox1.Image =pictureBox1.Image;
			g=Graphics.FromImage(pictureBox1.Image);
			Brush blkBrush=new SolidBrush(Color.Black);
			g.FillRectangle(blkBrush, 0, 0, w, h);
			Font f=new Font("ＭＳ ゴシック",(int)(h*0.15),GraphicsUnit.Pixel);
			Brush b=new SolidBrush(Color.White);
			string str=result.ToString()+"ms";
			SizeF size=g.MeasureString(str, f);
			g.DrawString(str,f,b,(int)((w-size.Width)/2.0),(int)((h-size.Height)/2.0));
			g.Dispose();
			f.Dispose();
			b.Dispose();
			blkBrush.Dispose();
			buttonClose.Focus();
		}
		private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Matches any key whose Keys name starts with J.
			if(e.KeyCode.ToString()[0]=='J'){
				ckRes=1;
			}
		}
	}
}
