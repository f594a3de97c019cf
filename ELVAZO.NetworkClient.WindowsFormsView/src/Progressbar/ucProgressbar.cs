/*
 * Draws a progress panel: a title on a horizontal gradient band, a message line below it, and a
 * hosted ProgressBar placed under the message. A resize to a nonzero size builds the title font,
 * the brushes and the spacing metrics. Each paint then draws with them and moves the child bar
 * into place. Setting Maximum to 0 switches the bar to marquee mode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ELVAZO.NetworkClient.WindowsFormsView.Progressbar
{
	public class ucProgressbar : Control
	{
		private Brush brushBackground;
		private Brush brushGradient;
		private int gradientHeight;
		private string titleString;
		private string messageString;
		private Font titleFont;
		private int titleIndent;
		private int messageIndentY;
		private ProgressBar progressBar;
		private int progressMaximum;
		private int progressValue;

		public string Title
		{
			get
			{
				return titleString;
			}
			set
			{
				titleString = value;
				Invalidate();
			}
		}
		
		public string Message
		{
			get
			{
				return messageString;
			}
			set
			{
				messageString = value;
				Invalidate();
			}
		}

		public int Maximum
		{
			get
			{
				return progressMaximum;
			}
			set
			{
				// For 0, only the style changes and the child bar keeps its old Maximum, so Value
				// is still checked against that old range.
				if ( value != progressMaximum )
				{
					if ( value == 0 )
					{
						if ( progressBar.Style != ProgressBarStyle.Marquee )
						{
							progressBar.Style = ProgressBarStyle.Marquee;
						}
						progressMaximum = value;
					}
					else
					{
						if ( progressBar.Style != ProgressBarStyle.Blocks )
						{
							progressBar.Style = ProgressBarStyle.Blocks;
						}
					    
					    progressBar.Maximum = value;
						// The bar's Maximum is read back after it is set, so the cached value
						// matches what the bar accepted.
						progressMaximum = progressBar.Maximum;
						// A Maximum below the Value moves the bar's Value down to it.
						progressValue = progressBar.Value;
					}
				}
			}
		}
		
		public int Value
		{
			get
			{
				return progressValue;
			}
			set
			{
				if ( value != progressValue )
				{
					progressBar.Value = value;
					// ProgressBar throws for a value outside its Minimum to Maximum range; the
					// cached value is only updated after a successful set.
					progressValue = progressBar.Value;
				}
			}
		}

		public ucProgressbar()
		{
			SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true );

			progressMaximum = 100;
			progressValue = 0;
			
			// Takes the default font before Font is replaced, so titleFont starts as that earlier
			// font.
			titleFont = Font;
			gradientHeight = 30;
			titleIndent = 10;
			Font = SystemFonts.MessageBoxFont;

			progressBar = new ProgressBar();
			progressBar.Left = 0;
			progressBar.Top = 0;
			// These sizes hold only until the first paint, which sets the bar's final position and
			// size.
			progressBar.Width = 30;
			progressBar.Height = 30;
			progressBar.Visible = true;
			progressBar.Maximum = progressMaximum;
			progressBar.Value = progressValue;
			progressBar.MarqueeAnimationSpeed = 30;
			Controls.Add( progressBar );
		}

		public int GetPreferredControlHeight()
		{
			int messageHeight = TextRenderer.MeasureText( messageString, Font ).Height;
			// Adds a messageIndentY gap under the band, under the message and under the bar; for
			// example, 30 + 15 + 15 + 15 + 20 + 15 = 110.
			return gradientHeight + messageIndentY + messageHeight + messageIndentY + progressBar.Height + messageIndentY;
		}

		private void DrawControl( Graphics g )
		{
			g.FillRectangle( brushBackground, ClientRectangle );
			
			g.FillRectangle( brushGradient, new Rectangle( 0, 0, Width, gradientHeight ) );
			TextRenderer.DrawText( g, titleString, titleFont, new Rectangle( titleIndent, 0, Width - titleIndent * 2 - 1, gradientHeight ), SystemColors.HighlightText, TextFormatFlags.VerticalCenter );
			
			int messageHeight = TextRenderer.MeasureText( messageString, Font ).Height;
			TextRenderer.DrawText( g, messageString, Font, new Rectangle( titleIndent, gradientHeight + messageIndentY, Width - titleIndent * 2 - 1, messageHeight ), ForeColor, TextFormatFlags.VerticalCenter );
			
			progressBar.Left = titleIndent;
			progressBar.Width = Width - titleIndent * 2;
			// Places the bar one messageIndentY gap below the message, which itself starts one gap
			// below the band.
			progressBar.Top = gradientHeight + messageHeight + messageIndentY * 2;
			progressBar.Height = 20;
		}

		private void SelectColorStyle()
		{
			// A LinearGradientBrush throws on a zero-sized rectangle, so nothing is rebuilt while
			// any dimension is 0.
			if ( Width != 0 && Height != 0 && gradientHeight != 0 )
			{
				// Frees what the previous resize made; until then titleFont is the shared default font.
				if ( brushGradient != null )
				{
					titleFont.Dispose();
					brushBackground.Dispose();
					brushGradient.Dispose();
				}
				titleFont = new Font( Font.FontFamily, 13 );
				titleIndent = TextRenderer.MeasureText( "W", titleFont ).Width;

				gradientHeight = TextRenderer.MeasureText( "1", titleFont ).Height;
				// The band is 1.5 title lines tall; a 20-pixel line gives 20 + 10 = 30.
				gradientHeight += TextRenderer.MeasureText( "1", titleFont ).Height / 2;
				messageIndentY = TextRenderer.MeasureText( "1", Font ).Height;

				brushBackground = new SolidBrush( SystemColors.Window );
				// The gradient spans the width at resize time, which is why each resize builds it
				// again.
				brushGradient = new System.Drawing.Drawing2D.LinearGradientBrush( new Rectangle( 0, 0, Width, gradientHeight ), 
				                                                  SystemColors.Desktop, 
				                                                  SystemColors.HotTrack, 
				                                                  System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
			}
		}

		protected override void OnResize( EventArgs e )
		{
			// Brushes and metrics are rebuilt before Invalidate, so the repaint uses the new size.
			SelectColorStyle();
			Invalidate();
			base.OnResize( e );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			DrawControl( e.Graphics );
			base.OnPaint( e );
		}
	}
}
