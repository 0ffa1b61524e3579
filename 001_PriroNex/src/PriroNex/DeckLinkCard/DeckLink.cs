using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using DeckLinkAPI;
using PriroNex;

namespace DeckLinkCard
{
    /// <summary>A display mode of the card, as listed in Configuration's resolution combo.</summary>
    public class DecklinkInfo
    {
        public string Name { get; set; }
        public _BMDDisplayMode DisplayMode { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public bool Interlaced { get; set; }
        /// <summary>Frames in one second of video (whole frames, rounded up).</summary>
        public int TotalFrames { get; set; }
        public double FramesPerSecond { get; set; }

        public override string ToString() => FrameWidth + "x" + FrameHeight + " " + FramesPerSecond.ToString("0.##", CultureInfo.InvariantCulture) + "fps " + Name;
    }

    /// <summary>Plays a PlayWindow out on the first DeckLink card: each rendered frame goes to the card's output.</summary>
    public class DeckLink
    {
        private readonly DecklinkInfo info;
        private readonly IDeckLink card;
        private readonly IDeckLinkOutput output;
        private readonly object sync = new object();
        private IDeckLinkMutableVideoFrame frame;
        private PlayWindow playWindow;

        public DeckLink(DecklinkInfo info)
        {
            this.info = info;
            new CDeckLinkIterator().Next(out card);
            output = card as IDeckLinkOutput;
        }

        /// <summary>Fills the combo with the display modes of the first card.</summary>
        public static void FillComboBoxVideoFormat(ComboBox comboBox)
        {
            new CDeckLinkIterator().Next(out IDeckLink card);
            if (!(card is IDeckLinkOutput output))
                return;
            output.GetDisplayModeIterator(out IDeckLinkDisplayModeIterator modes);
            for (modes.Next(out IDeckLinkDisplayMode mode); mode != null; modes.Next(out mode))
            {
                mode.GetName(out string name);
                mode.GetFrameRate(out long frameDuration, out long timeScale);
                double fps = (double)timeScale / frameDuration;
                _BMDFieldDominance dominance = mode.GetFieldDominance();
                comboBox.Items.Add(new DecklinkInfo
                {
                    Name = name,
                    DisplayMode = mode.GetDisplayMode(),
                    FrameWidth = mode.GetWidth(),
                    FrameHeight = mode.GetHeight(),
                    Interlaced = dominance == _BMDFieldDominance.bmdLowerFieldFirst || dominance == _BMDFieldDominance.bmdUpperFieldFirst,
                    TotalFrames = (int)Math.Ceiling(fps),
                    FramesPerSecond = fps
                });
            }
        }

        /// <summary>External key: the card outputs fill and key; otherwise the keyer is off.</summary>
        public void SetExternalKey(bool externalKey)
        {
            if (!(card is IDeckLinkKeyer keyer))
                return;
            if (externalKey)
            {
                keyer.Enable(1);
                keyer.SetLevel(255);
            }
            else
                keyer.Disable();
        }

        public void StartAcquisition(PlayWindow window)
        {
            if (output == null || window == null || info == null)
                return;
            lock (sync)
            {
                output.EnableVideoOutput(info.DisplayMode, _BMDVideoOutputFlags.bmdVideoOutputFlagDefault);
                output.CreateVideoFrame(info.FrameWidth, info.FrameHeight, info.FrameWidth * 4, _BMDPixelFormat.bmdFormat8BitBGRA, _BMDFrameFlags.bmdFrameFlagDefault, out frame);
                playWindow = window;
                playWindow.FrameRendered += PlayWindow_FrameRendered;
            }
        }

        public void StopAcquisition()
        {
            lock (sync)
            {
                if (playWindow != null)
                    playWindow.FrameRendered -= PlayWindow_FrameRendered;
                playWindow = null;
                if (frame != null)
                    output.DisableVideoOutput();
                frame = null;
                (card as IDeckLinkKeyer)?.Disable();
            }
        }

        /// <summary>Copies the BGRA frame of the play window into the card's frame and shows it.</summary>
        private void PlayWindow_FrameRendered(byte[] bgra, int width, int height)
        {
            lock (sync)
            {
                if (frame == null || bgra == null)
                    return;
                frame.GetBytes(out IntPtr buffer);
                int rowBytes = frame.GetRowBytes(), copy = Math.Min(rowBytes, width * 4);
                for (int y = 0; y < Math.Min(height, frame.GetHeight()); y++)
                    Marshal.Copy(bgra, y * width * 4, buffer + y * rowBytes, copy);
                output.DisplayVideoFrameSync(frame);
            }
        }
    }
}
