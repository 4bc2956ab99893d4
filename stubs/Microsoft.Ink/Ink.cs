// Stand-in for the Windows Tablet PC ink API (Microsoft.Ink): holds strokes and reads them as
// plain shapes, one character a stroke. It is not a handwriting engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Microsoft.Ink
{
    public enum RecognitionStatus { NoError }

    public class Ink
    {
        public Strokes Strokes { get; } = new Strokes();

        public void CreateStroke(Point[] points) => Strokes.Items.Add(points);
    }

    public class Strokes
    {
        internal readonly List<Point[]> Items = new List<Point[]>();

        public int Count => Items.Count;
    }

    public class Recognizers : IEnumerable
    {
        /// <summary>
        /// The installed list is fixed to these two recognizers in this stub, unlike Microsoft.Ink,
        /// where Recognizers lists the recognizers installed on the machine.
        /// </summary>
        private readonly Recognizer[] installed =
        {
            new Recognizer(1033), // English (United States), the default
            new Recognizer(1031), // German (Germany)
        };

        public Recognizer GetDefaultRecognizer() => installed[0];

        public IEnumerator GetEnumerator() => installed.GetEnumerator();
    }

    public class Recognizer
    {
        internal Recognizer(short lcid) { Languages = new[] { lcid }; }

        public short[] Languages { get; }

        public RecognizerContext CreateRecognizerContext() => new RecognizerContext();
    }

    public class RecognitionResult
    {
        public string TopString { get; internal set; }
    }

    public class RecognizerContext
    {
        public Strokes Strokes { get; set; }

        /// <summary>Reads the strokes left to right, by their leftmost x.</summary>
        public RecognitionResult Recognize(out RecognitionStatus status)
        {
            var text = new StringBuilder();
            foreach (var points in Strokes.Items.OrderBy(p => p.Min(q => q.X)))
                text.Append(Read(points));
            // Status is always NoError in this stub, while the real Recognize can report other
            // RecognitionStatus values.
            status = RecognitionStatus.NoError;
            return new RecognitionResult { TopString = text.ToString() };
        }

        private static char Read(Point[] points)
        {
            int w = points.Max(p => p.X) - points.Min(p => p.X);
            int h = points.Max(p => p.Y) - points.Min(p => p.Y);
            Point first = points[0], last = points[points.Length - 1];
            if (w <= 2 && h <= 2) return '.';
            double gap = Math.Sqrt(Math.Pow(first.X - last.X, 2) + Math.Pow(first.Y - last.Y, 2));
            if (points.Length >= 3 && gap <= Math.Max(w, h) / 4.0) return 'o';
            if (h >= 2 * w) return 'l';
            if (w >= 2 * h) return '-';
            Point right = last.X > first.X ? last : first, left = right == last ? first : last;
            return right.Y < left.Y ? '/' : '\\';
        }
    }
}
