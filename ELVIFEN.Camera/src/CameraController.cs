/*
 * Polls a VideoCapture on a 10 ms timer. Each tick grabs and retrieves a frame into a new Mat and
 * publishes it through CurrentFrame, whose setter raises OnNewFrame. The constructor builds both
 * the capture and the timer, so Start and Stop only toggle the timer. A lock-guarded flag makes
 * ticks skip while a grab is still running.
 */
using OpenCvSharp;
using System;
using System.Diagnostics.Eventing.Reader;
using Timer = System.Timers.Timer;

namespace ELVIFEN.Camera
{
    public class CameraController
    {
        private VideoCapture _capture;

        public VideoCapture Capture
        {
            get { return _capture; }
            set
            {
                _capture = value;
            }
        }

        private Mat _currentFrame = null;

        public Mat CurrentFrame
        {
            get { return _currentFrame; }
            set {
                _currentFrame = value;
                // Null is stored silently, and handlers get the stored Mat instance itself.
                if (_currentFrame != null) {
                    if (OnNewFrame != null) { OnNewFrame(this, _currentFrame); }
                } 
            }
        }

        private bool _initialized = false;

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public event EventHandler<Mat> OnNewFrame;

        public CameraController()
        {
            InitCapture();
            Initialized = true;
        }

        public CameraController(bool startrunning) : this()
        {
            if (startrunning) { Start(); }
        }

        public void Start()
        {
            frametimer.Start();
        }

        public void Stop()
        {
            frametimer.Stop();
        }

        private void InitCapture()
        {
            var cap = new VideoCapture();

            frametimer = new Timer(10); // every 10ms
            frametimer.Elapsed += Frametimer_Elapsed;

            Capture = cap;
        }

        Timer frametimer;
        volatile bool grabbing = false;
        private readonly object grabLock = new object();

        private void Frametimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (grabLock)
            {
                // Overlapping ticks return at once instead of queueing behind the current grab.
                if (grabbing) { return; }
                grabbing = true;
            }
            if (Capture.Grab())
            {
                // A new Mat for each frame keeps earlier frames held by handlers from being
                // overwritten.
                Mat frame = new Mat();
                Capture.Retrieve(frame);
                CurrentFrame = frame;
            }

            // The volatile write lets the next tick see the cleared flag.
            grabbing = false;
        }
    }
}
