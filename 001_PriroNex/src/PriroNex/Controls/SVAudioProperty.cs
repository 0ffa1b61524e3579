namespace PriroNex
{
    public class SVAudioProperty : SVProperty
    {
        private SVAudio _SVAudio;

        public SVAudioProperty(SVAudio SVAudio)
            : base(SVAudio)
        {
            _SVAudio = SVAudio;
        }

        public string FileName
        {
            get { return _SVAudio.FileName; }
            set { _SVAudio.FileName = value; }
        }

        public bool AudioContinuos
        {
            get { return _SVAudio.AudioContinuos; }
            set { _SVAudio.AudioContinuos = value; }
        }

        public override void Dispose()
        {
            _SVAudio = null;
            base.Dispose();
        }
    }
}
