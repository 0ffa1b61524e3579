/*
 * Declares callback signatures for DeckLink device discovery, video output with a prerolling flag,
 * audio output and playback stop.
 */
using System.Diagnostics.CodeAnalysis;
using PriroNex;
using PriroNex.BaseClass;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using DeckLinkAPI;

namespace DeckLinkCard
{
    public delegate void DeckLinkDiscoveryHandler(IDeckLink decklinkDevice);
    public delegate void DeckLinkVideoOutputHandler(bool prerolling);
    public delegate void DeckLinkAudioOutputHandler();
    public delegate void DeckLinkPlaybackStoppedHandler();

}
