/*
 * A WinForms control that draws a grid of sensor tiles into a bitmap and shows it as its
 * background image. The constructor loads signal icons and selection icons from the Resources
 * folder under the startup path. Drawing lays out the tile rectangles on its first call, then
 * paints each tile's border, signal icon, selection icon, battery bar, connection dot and
 * two-digit number. A left double-click toggles the selection flag of the tile under the cursor
 * and records its 1-based number; the change shows only at the next Drawing call, and nothing
 * happens before the first one.
 */
namespace EmgServer.Wireless
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;

    public class UCSensorState : UserControl
    {
        /// <summary>
        /// Filled in load order: wifigreen, wifiyellow, wifired, wifinull; Drawing indexes it
        /// directly with each wifiIntensities value, so those values must be 0 to 3.
        /// </summary>
        private Image[] m_ImageForWifis;
        /// <summary>
        /// Index 0 is drawn for a selected tile and index 1 for an unselected one.
        /// </summary>
        private Image[] m_ImageForSelects;
        /// <summary>
        /// Created by the first Drawing call with that call's sensorCount and kept afterwards, so
        /// later calls must not pass a larger count.
        /// </summary>
        public bool[] m_IsSensorSelecteds;
        private RectangleF[] m_RectangleFForSensorPoses;
        /// <summary>
        /// 1-based tile number of the last double-clicked tile, matching the label drawn on it;
        /// stays 0 until a tile is hit.
        /// </summary>
        public int m_CurrentSensorId;
        /// <summary>
        /// Stays -1 until Drawing is first called.
        /// </summary>
        private int m_SensorCount = -1;
        private IContainer components;

        /// <summary>
        /// 初始化和添加图片
        /// </summary>
        public UCSensorState()
        {
            // Must run before the image loads; it turns on double buffering and attaches the
            // double-click handler.
            this.InitializeComponent();
            // Any exception from a file load is swallowed, so construction still succeeds even if
            // the icon arrays end up null or only partly filled.
            try
            {
                if (m_ImageForWifis == null)
                {
                    m_ImageForWifis = new Image[4];
                    m_ImageForWifis[0] = Image.FromFile(Application.StartupPath + @"/Resources/wifigreen.png");
                    m_ImageForWifis[1] = Image.FromFile(Application.StartupPath + @"/Resources/wifiyellow.png");
                    m_ImageForWifis[2] = Image.FromFile(Application.StartupPath + @"/Resources/wifired.png");
                    m_ImageForWifis[3] = Image.FromFile(Application.StartupPath + @"/Resources/wifinull.png");
                }
                if (m_ImageForSelects == null)
                {
                    m_ImageForSelects = new Image[2];
                    m_ImageForSelects[0] = Image.FromFile(Application.StartupPath + @"/Resources/select.png");
                    m_ImageForSelects[1] = Image.FromFile(Application.StartupPath + @"/Resources/unselect.png");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// isConnecteds:3连接成功并有数据传来 2连接成功无数据 1断开,
        /// wifiIntensities: 0 信号强 1 信好一般 2 信号差 3 没信号(无数据)
        /// batteries 电压0-1
        /// </summary>
        /// <param name="sensorCount"></param>
        /// <param name="isConnecteds"></param>
        /// <param name="wifiIntensities"></param>
        /// <param name="batteries"></param>
        public void Drawing(int sensorCount, int[] isConnecteds,int[] wifiIntensities,float[] batteries)
        {
            if(m_IsSensorSelecteds == null)
            {
                m_IsSensorSelecteds = new bool[sensorCount];
            }
            m_SensorCount = sensorCount;
            // A new bitmap the size of the control is drawn on every call and becomes the
            // background image at the end.
            Bitmap image = new Bitmap(this.Width, this.Height);
            Graphics g = Graphics.FromImage(image);
            g.SmoothingMode = SmoothingMode.HighQuality;
            if (m_RectangleFForSensorPoses == null)
            {
                m_RectangleFForSensorPoses = new RectangleF[m_SensorCount];
                // Tiles are a quarter of the control in each direction, minus one pixel, four to a
                // row. At the default 970 by 89 size, wV is 241.5 and wH is 21.25, so sensor index
                // 5 lands at X 241.5, Y 21.25. The rectangles are built only once, so a later
                // resize does not move them.
                float wV = this.Width / 4F - 1;
                float wH = this.Height / 4F - 1;
                for (int i = 0; i < sensorCount; i++)
                {
                    m_RectangleFForSensorPoses[i] = new RectangleF();
                    if (i < 4)
                    {
                        m_RectangleFForSensorPoses[i].X = i * wV;
                        m_RectangleFForSensorPoses[i].Y = 0;
                    }
                    else if (i >= 4 && i < 8)
                    {
                        m_RectangleFForSensorPoses[i].X = (i - 4) * wV;
                        m_RectangleFForSensorPoses[i].Y = wH;
                    }
                    else if (i >= 8 && i < 12)
                    {
                        m_RectangleFForSensorPoses[i].X = (i -8) * wV;
                        m_RectangleFForSensorPoses[i].Y = wH * 2;
                    }
                    else
                    {
                        m_RectangleFForSensorPoses[i].X = (i - 12) * wV;
                        m_RectangleFForSensorPoses[i].Y = wH * 3;
                    }
                    m_RectangleFForSensorPoses[i].Width = wV;
                    m_RectangleFForSensorPoses[i].Height = wH;
                }
            }
            for (int i = 0; i < sensorCount; i++)
            {
                g.DrawRectangle(Pens.Tomato, m_RectangleFForSensorPoses[i].X, m_RectangleFForSensorPoses[i].Y, m_RectangleFForSensorPoses[i].Width, m_RectangleFForSensorPoses[i].Height);
                //wifi画
                g.DrawImage(m_ImageForWifis[wifiIntensities[i]], m_RectangleFForSensorPoses[i].X + m_RectangleFForSensorPoses[i].Width / 3 + 4, m_RectangleFForSensorPoses[i].Y + (int)(m_RectangleFForSensorPoses[i].Height * 0.1F) + 7, m_RectangleFForSensorPoses[i].Width * 0.3F, m_RectangleFForSensorPoses[i].Height * 0.3F);
                //图片
                if (m_IsSensorSelecteds[i])
                {
                    g.DrawImage(m_ImageForSelects[0], m_RectangleFForSensorPoses[i].X + m_RectangleFForSensorPoses[i].Width / 3 - 25, m_RectangleFForSensorPoses[i].Y + (int)(m_RectangleFForSensorPoses[i].Height * 0.1F) + 25, m_RectangleFForSensorPoses[i].Width * 0.3F, m_RectangleFForSensorPoses[i].Height * 0.3F);
                }
                else
                {
                    g.DrawImage(m_ImageForSelects[1], m_RectangleFForSensorPoses[i].X + m_RectangleFForSensorPoses[i].Width / 3 - 25, m_RectangleFForSensorPoses[i].Y + (int)(m_RectangleFForSensorPoses[i].Height * 0.1F) + 25, m_RectangleFForSensorPoses[i].Width * 0.3F, m_RectangleFForSensorPoses[i].Height * 0.3F);
                }
                // The battery outline sits at 67 percent of the tile width plus 10 pixels, starts
                // 20 percent down, and is half the tile height tall.
                g.DrawRectangle(Pens.Black, m_RectangleFForSensorPoses[i].X + (int)(m_RectangleFForSensorPoses[i].Width * 0.67F) + 10, m_RectangleFForSensorPoses[i].Y + (int)(m_RectangleFForSensorPoses[i].Height * 0.2F), m_RectangleFForSensorPoses[i].Width * 0.15F, (int)(m_RectangleFForSensorPoses[i].Height * 0.5F));
                //电量
                if (batteries[i] >= 1)
                {
                    // A value of 1 or more is written back as 1 into the caller's array, so it
                    // draws a full bar.
                    batteries[i] = 1;
                }
                // The green fill is shifted down by (1 - battery) of the outline height, so it
                // rises from the bottom. With a 21.25 tile height and a battery of 0.4, it starts
                // 6.375 below the outline top and is (int)4.25 = 4 pixels tall.
                g.FillRectangle(Brushes.Green, m_RectangleFForSensorPoses[i].X + (int)(m_RectangleFForSensorPoses[i].Width * 0.67F) + 10, m_RectangleFForSensorPoses[i].Y + (int)(m_RectangleFForSensorPoses[i].Height * 0.2F) + (1 - batteries[i]) * (m_RectangleFForSensorPoses[i].Height * 0.5F), m_RectangleFForSensorPoses[i].Width * 0.15F, (int)(m_RectangleFForSensorPoses[i].Height * 0.5F * batteries[i]));
            }
            //连接状态
            for(int i = 0; i < sensorCount; i++)
            {
                // Any state other than 3, 2 or 1 draws no dot.
                if (isConnecteds[i] == 3)
                {
                    // The width and height are both 20 percent of the tile width, so the dot is a
                    // circle.
                    g.FillEllipse(Brushes.Green, m_RectangleFForSensorPoses[i].X + 38f, m_RectangleFForSensorPoses[i].Y + 40, m_RectangleFForSensorPoses[i].Width*0.2F, m_RectangleFForSensorPoses[i].Width * 0.2F);
                }
                else if (isConnecteds[i] == 2)
                {
                    g.FillEllipse(Brushes.Blue, m_RectangleFForSensorPoses[i].X + 38f, m_RectangleFForSensorPoses[i].Y + 40, m_RectangleFForSensorPoses[i].Width * 0.2F, m_RectangleFForSensorPoses[i].Width * 0.2F);
                }
                else if (isConnecteds[i] == 1)
                {
                    g.FillEllipse(Brushes.Red, m_RectangleFForSensorPoses[i].X + 38f, m_RectangleFForSensorPoses[i].Y + 40, m_RectangleFForSensorPoses[i].Width * 0.2F, m_RectangleFForSensorPoses[i].Width * 0.2F);
                }
            }
            //id
            Font font = new Font("宋体", 10);
            for (int i = 0; i < sensorCount; i++)
            {
                // Formats the number as two digits, so index 0 prints as 01.
                g.DrawString((i + 1).ToString("00"), font, Brushes.Blue, m_RectangleFForSensorPoses[i].X + 5, m_RectangleFForSensorPoses[i].Y + 10);
            }
            // The font and graphics are released before the bitmap is handed to the control.
            font.Dispose();
            g.Dispose();
            g = null;
            // The old image is detached before it is disposed, so the control never keeps a
            // reference to a disposed bitmap.
            if (this.BackgroundImage != null)
            {
                Image oldImage = this.BackgroundImage;
                this.BackgroundImage = null;
                oldImage.Dispose();
            }
            this.BackgroundImage = image;
            // Forces an immediate repaint, so the new background appears at once.
            this.Refresh();
        }

        private void UCSensorState_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Both arrays are created only by Drawing, so a double-click before the first draw
            // does nothing.
            if (m_RectangleFForSensorPoses == null || m_IsSensorSelecteds == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Left)
            {
                // The first rectangle that contains the point wins, and the loop stops there.
                for (int i = 0; i < m_RectangleFForSensorPoses.Length; i++)
                {
                    if (m_RectangleFForSensorPoses[i].Contains(e.Location))
                    {
                        m_CurrentSensorId = i + 1;
                        // Each double-click flips the flag, so clicking the same tile twice
                        // returns it to its previous state.
                        if (!m_IsSensorSelecteds[i])
                        {
                            m_IsSensorSelecteds[i] = true;
                        }
                        else
                        {
                            m_IsSensorSelecteds[i] = false;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Releases designer-created components only when called from Dispose, then lets the base
        /// class free the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: a 970 by 89 default size, double buffering to avoid flicker, and the
        /// double-click handler wiring.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UCSensorState
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "UCSensorState";
            this.Size = new System.Drawing.Size(970, 89);
            this.MouseDoubleClick += new MouseEventHandler(this.UCSensorState_MouseDoubleClick);
            this.ResumeLayout(false);

        }
    }
}
