using System;
using System.Windows;
using System.Windows.Media.Animation;
using DynloadXaml;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Animation for media slide
    /// </summary>
    public class SVDoubleAnimation : DoubleAnimation
    {
        /// <summary>
        /// The length of Animation in frame
        /// </summary>
        private double _totalFrame = 1;
        /// <summary>
        /// The duration of Animation in frame
        /// </summary>
        private double _durationFrame = 1;
        /// <summary>
        /// Begin time of animation in frame
        /// </summary>
        private double _beginFrame = 0;

        /// <summary>
        /// ID of the animation
        /// </summary>
        private String _idString = String.Empty;

        /// <summary>
        /// Indication if the animation is created by program
        /// </summary>
        private bool _isAuto = false;

        public double TotalFrame
        {
            get { return _totalFrame; }
            set { _totalFrame = value; }
        }
        
        public double DurationFrame
        {
            get { return _durationFrame; }
            set { _durationFrame = value; }
        }
        
        public double BeginFrame
        {
            get { return _beginFrame; }
            set { _beginFrame = value; }
        }

        public string IDString
        {
            get { return _idString; }
            set { _idString = value; }
        }

        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        /// <summary>
        /// Construction of the doubleanimation
        /// </summary>
        public SVDoubleAnimation() : base()
        {

        }

        /// <summary>
        /// Set real timeline
        /// </summary>
        public void SetTimeline()
        {
            var duration = this.Duration;
            // Set duration from total duration and percentage
            this.Duration = TimeSpan.FromTicks((long)(duration.TimeSpan.Ticks * (DurationFrame / TotalFrame)));
            // Set begin time from duration times percentage
            this.BeginTime =
                    this.BeginTime + TimeSpan.FromTicks((long)(duration.TimeSpan.Ticks * (BeginFrame / TotalFrame)));
        }

        /// <summary>
        /// Clone 
        /// </summary>
        /// <returns></returns>
        public new SVDoubleAnimation Clone()
        {
            XamlUtility xml = new XamlUtility();
            return xml.CloneViaXamlSerialization(this) as SVDoubleAnimation;
        }
    }
}
