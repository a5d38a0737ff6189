// Stand-in for Google Play services vision (Android.Gms.Vision): a started camera source hands its processor the text the phone's camera is shown.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1
    }

    public abstract class Detector : Java.Lang.Object
    {
        internal IProcessor Processor;

        /// <summary>
        /// Always true, whereas Google's detector can report false while its libraries are still
        /// unavailable.
        /// </summary>
        public bool IsOperational => true;

        public void SetProcessor(IProcessor processor)
        {
            Processor = processor;
        }

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray items)
            {
                DetectedItems = items;
            }

            public SparseArray DetectedItems { get; }
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        private readonly Detector m_detector;

        private CameraSource(Detector detector)
        {
            m_detector = detector;
        }

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            Device device = Device.Current;
            device.Cameras.Remove(this);
            device.Cameras.Add(this);
            if (device.CameraText != null)
            {
                Show(device.CameraText);
            }
            return this;
        }

        public void Stop()
        {
            Device.Current.Cameras.Remove(this);
        }

        /// <summary>
        /// Empty body: neither callback is ever called, whereas a real camera source fires the
        /// shutter and delivers the JPEG.
        /// </summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback jpeg)
        {
        }

        // the frame the camera sees: each line of text is a block
        internal void Show(string text)
        {
            var items = new SparseArray();
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                items.Put(i, new Texts.TextBlock(lines[i]));
            }
            m_detector.Processor?.ReceiveDetections(new Detector.Detections(items));
        }

        public interface IShutterCallback
        {
        }

        public interface IPictureCallback
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Detector m_detector;

            public Builder(Context context, Detector detector)
            {
                m_detector = detector;
            }

            /// <summary>
            /// These four settings are ignored and return the builder unchanged.
            /// </summary>
            public Builder SetFacing(CameraFacing facing) => this;
            public Builder SetRequestedPreviewSize(int width, int height) => this;
            public Builder SetRequestedFps(float fps) => this;
            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;
            public CameraSource Build() => new CameraSource(m_detector);
        }
    }
}

namespace Android.Gms.Vision.Texts
{
    public class TextBlock : Java.Lang.Object
    {
        internal TextBlock(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class TextRecognizer : Detector
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public TextRecognizer Build() => new TextRecognizer();
        }
    }
}
