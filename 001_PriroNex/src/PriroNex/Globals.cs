/*
 * Holds process-wide shared state through one lazily created instance: a stopwatch and a
 * Multimedia.Timer that start running when that instance is built, a play window time, and three
 * version flags. The flags are loaded from PriroNexConfig in the constructor, and each flag setter
 * writes its value back and saves at once. PriroNexConfig.Instance must therefore be usable before
 * Globals.Instance is first read.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using PriroNex.Class;
using Multimedia;

namespace PriroNex
{
    public class Globals
    {
        private Stopwatch _globalStopWatch;
        private TimeSpan _playWindowTime;

        private bool _falconVersion;
        private bool _divingVersion;
        private bool _shootingVersion;
        /// <summary>
        /// With all three flags false this is true. With only DivingVersion true it is false.
        /// </summary>
        public  bool StandardVersion => !_falconVersion && !_divingVersion  && !_shootingVersion;

        public  bool FalconVersion
        {
            get => _falconVersion;
            set
            {
                _falconVersion = value;
                
                // Every assignment writes and saves immediately, even when the value is unchanged.
                PriroNexConfig.Instance.SetRegistryValue<bool>("FalconVersion", value);
                PriroNexConfig.Instance.SaveRegistryValue();
                
            }
        }

        public  bool DivingVersion
        {
            get => _divingVersion;
            set
            {
                _divingVersion = value;
                PriroNexConfig.Instance.SetRegistryValue<bool>("DivingVersion", value);
                PriroNexConfig.Instance.SaveRegistryValue();
            }
        }

        public  bool ShootingVersion
        {
            get => _shootingVersion;
            set
            {
                _shootingVersion = value;
                PriroNexConfig.Instance.SetRegistryValue<bool>("ShootingVersion",value);
                PriroNexConfig.Instance.SaveRegistryValue();
            }
        }
        
        
        private static  Globals _instance = null;

        private Multimedia.Timer _mmTimer;

        public  static Globals Instance
        {
            get
            {
                // The first read of Instance runs the constructor, which starts the stopwatch and
                // timer and loads the flags.
                if (_instance == null)
                {
                    _instance = new Globals();
                }

                return _instance;
            }
        }

        /// <summary>
        /// This is a plain stored value with no checks, and Globals itself never reads or sets it.
        /// </summary>
        public  TimeSpan PlayWindowTime
        {
            get => _playWindowTime;
            set => _playWindowTime = value;
        }

        public  Stopwatch GlobalStopWatch
        {
            // The stopwatch is started in the constructor, so its elapsed time counts from the
            // first access to Instance.
            get => _globalStopWatch;
           
        }

        public  Multimedia.Timer MMTimer
        {
            get => _mmTimer;
            
        }

        private Globals()
        {
            _globalStopWatch = new Stopwatch();
            _globalStopWatch.Start();
            _mmTimer = new Multimedia.Timer();
            // Period and Resolution are assigned before Start, so the timer begins running with
            // these settings.
            _mmTimer.Period = 10;
            _mmTimer.Resolution = 1;
            _mmTimer.Start(true);

            _falconVersion = PriroNexConfig.Instance.GetRegistryValue<bool>("FalconVersion");
            _divingVersion = PriroNexConfig.Instance.GetRegistryValue<bool>("DivingVersion");
            _shootingVersion = PriroNexConfig.Instance.GetRegistryValue<bool>("ShootingVersion");
        }
    }

}
