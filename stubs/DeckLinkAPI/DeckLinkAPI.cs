// Stand-in for DeckLinkAPI (the Blackmagic DeckLink SDK COM interop, served by no registry). The card is
// a device: this stand-in has one software card with the usual SD/HD display modes. Its output takes the
// frames it is given; like a card without a keyer, it offers no IDeckLinkKeyer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DeckLinkAPI
{
    public enum _BMDDisplayMode { bmdModeNTSC, bmdModePAL, bmdModeHD720p50, bmdModeHD720p5994, bmdModeHD720p60, bmdModeHD1080i50, bmdModeHD1080i5994, bmdModeHD1080p25, bmdModeHD1080p2997, bmdModeHD1080p50, bmdModeHD1080p5994, bmdModeHD1080p6000 }
    public enum _BMDFieldDominance { bmdUnknownFieldDominance, bmdLowerFieldFirst, bmdUpperFieldFirst, bmdProgressiveFrame }
    public enum _BMDPixelFormat { bmdFormat8BitBGRA }
    public enum _BMDVideoOutputFlags { bmdVideoOutputFlagDefault }
    public enum _BMDFrameFlags { bmdFrameFlagDefault }

    public interface IDeckLink { }

    public interface IDeckLinkIterator { void Next(out IDeckLink deckLinkInstance); }

    public interface IDeckLinkDisplayModeIterator { void Next(out IDeckLinkDisplayMode deckLinkDisplayMode); }

    public interface IDeckLinkDisplayMode
    {
        int GetWidth();
        int GetHeight();
        void GetName(out string name);
        _BMDDisplayMode GetDisplayMode();
        void GetFrameRate(out long frameDuration, out long timeScale);
        _BMDFieldDominance GetFieldDominance();
    }

    public interface IDeckLinkVideoFrame
    {
        int GetWidth();
        int GetHeight();
        int GetRowBytes();
        void GetBytes(out IntPtr buffer);
    }

    public interface IDeckLinkMutableVideoFrame : IDeckLinkVideoFrame { }

    public interface IDeckLinkOutput
    {
        void GetDisplayModeIterator(out IDeckLinkDisplayModeIterator iterator);
        void EnableVideoOutput(_BMDDisplayMode displayMode, _BMDVideoOutputFlags flags);
        void DisableVideoOutput();
        void CreateVideoFrame(int width, int height, int rowBytes, _BMDPixelFormat pixelFormat, _BMDFrameFlags flags, out IDeckLinkMutableVideoFrame outFrame);
        void DisplayVideoFrameSync(IDeckLinkVideoFrame theFrame);
    }

    public interface IDeckLinkKeyer
    {
        void Enable(int isExternal);
        void SetLevel(byte level);
        void Disable();
    }

    /// <summary>Lists the cards: here the one software card.</summary>
    public class CDeckLinkIterator : IDeckLinkIterator
    {
        private static readonly IDeckLink[] cards = { new SoftwareDeckLink() };
        private int next;

        public void Next(out IDeckLink deckLinkInstance) => deckLinkInstance = next < cards.Length ? cards[next++] : null;
    }

    internal sealed class SoftwareDeckLink : IDeckLink, IDeckLinkOutput
    {
        private static readonly DisplayMode[] modes =
        {
            new DisplayMode("NTSC", _BMDDisplayMode.bmdModeNTSC, 720, 486, 1001, 30000, _BMDFieldDominance.bmdLowerFieldFirst),
            new DisplayMode("PAL", _BMDDisplayMode.bmdModePAL, 720, 576, 1000, 25000, _BMDFieldDominance.bmdUpperFieldFirst),
            new DisplayMode("720p50", _BMDDisplayMode.bmdModeHD720p50, 1280, 720, 1000, 50000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("720p59.94", _BMDDisplayMode.bmdModeHD720p5994, 1280, 720, 1001, 60000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("720p60", _BMDDisplayMode.bmdModeHD720p60, 1280, 720, 1000, 60000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("1080i50", _BMDDisplayMode.bmdModeHD1080i50, 1920, 1080, 1000, 25000, _BMDFieldDominance.bmdUpperFieldFirst),
            new DisplayMode("1080i59.94", _BMDDisplayMode.bmdModeHD1080i5994, 1920, 1080, 1001, 30000, _BMDFieldDominance.bmdUpperFieldFirst),
            new DisplayMode("1080p25", _BMDDisplayMode.bmdModeHD1080p25, 1920, 1080, 1000, 25000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("1080p29.97", _BMDDisplayMode.bmdModeHD1080p2997, 1920, 1080, 1001, 30000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("1080p50", _BMDDisplayMode.bmdModeHD1080p50, 1920, 1080, 1000, 50000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("1080p59.94", _BMDDisplayMode.bmdModeHD1080p5994, 1920, 1080, 1001, 60000, _BMDFieldDominance.bmdProgressiveFrame),
            new DisplayMode("1080p60", _BMDDisplayMode.bmdModeHD1080p6000, 1920, 1080, 1000, 60000, _BMDFieldDominance.bmdProgressiveFrame)
        };
        private _BMDDisplayMode? enabledMode;

        public void GetDisplayModeIterator(out IDeckLinkDisplayModeIterator iterator) => iterator = new ModeIterator(modes);

        public void EnableVideoOutput(_BMDDisplayMode displayMode, _BMDVideoOutputFlags flags)
        {
            if (enabledMode != null)
                throw new COMException("Video output already enabled", unchecked((int)0x80004005));
            enabledMode = displayMode;
        }

        public void DisableVideoOutput() => enabledMode = null;

        public void CreateVideoFrame(int width, int height, int rowBytes, _BMDPixelFormat pixelFormat, _BMDFrameFlags flags, out IDeckLinkMutableVideoFrame outFrame)
            => outFrame = new VideoFrame(width, height, rowBytes);

        public void DisplayVideoFrameSync(IDeckLinkVideoFrame theFrame)
        {
            if (enabledMode == null)
                throw new COMException("Video output not enabled", unchecked((int)0x80004005));
        }
    }

    internal sealed class DisplayMode : IDeckLinkDisplayMode
    {
        private readonly string name;
        private readonly _BMDDisplayMode mode;
        private readonly int width, height;
        private readonly long duration, scale;
        private readonly _BMDFieldDominance dominance;

        public DisplayMode(string name, _BMDDisplayMode mode, int width, int height, long duration, long scale, _BMDFieldDominance dominance)
        {
            this.name = name; this.mode = mode; this.width = width; this.height = height;
            this.duration = duration; this.scale = scale; this.dominance = dominance;
        }

        public int GetWidth() => width;
        public int GetHeight() => height;
        public void GetName(out string name) => name = this.name;
        public _BMDDisplayMode GetDisplayMode() => mode;
        public void GetFrameRate(out long frameDuration, out long timeScale) { frameDuration = duration; timeScale = scale; }
        public _BMDFieldDominance GetFieldDominance() => dominance;
    }

    internal sealed class ModeIterator : IDeckLinkDisplayModeIterator
    {
        private readonly IEnumerator<IDeckLinkDisplayMode> modes;
        public ModeIterator(IEnumerable<IDeckLinkDisplayMode> modes) { this.modes = modes.GetEnumerator(); }
        public void Next(out IDeckLinkDisplayMode deckLinkDisplayMode) => deckLinkDisplayMode = modes.MoveNext() ? modes.Current : null;
    }

    internal sealed class VideoFrame : IDeckLinkMutableVideoFrame
    {
        private readonly int width, height, rowBytes;
        private readonly IntPtr buffer;

        public VideoFrame(int width, int height, int rowBytes)
        {
            this.width = width; this.height = height; this.rowBytes = rowBytes;
            buffer = Marshal.AllocHGlobal(rowBytes * height);
        }

        ~VideoFrame() => Marshal.FreeHGlobal(buffer);

        public int GetWidth() => width;
        public int GetHeight() => height;
        public int GetRowBytes() => rowBytes;
        public void GetBytes(out IntPtr buffer) => buffer = this.buffer;
    }
}
