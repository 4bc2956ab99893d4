/*
 * Turns pen strokes into text with the Microsoft.Ink handwriting recognizer, as a console helper.
 * Main reads one JSON line from standard input into InRequest and builds an Ink object from the
 * stroke points. It then picks a recognizer for the optional language through PickRecognizer and
 * recognizes all strokes together. Results and failures alike go to standard output as one
 * OutResponse JSON line through Write. Run with "--pen", it skips all of this and prints the
 * SM_DIGITIZER system metric instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Ink;

[System.Runtime.Serialization.DataContract]
internal sealed class InPoint
{
    [System.Runtime.Serialization.DataMember(Name = "x")] public float X;
    [System.Runtime.Serialization.DataMember(Name = "y")] public float Y;
    [System.Runtime.Serialization.DataMember(Name = "t")] public long T;
}

[System.Runtime.Serialization.DataContract]
internal sealed class InRequest
{
    [System.Runtime.Serialization.DataMember(Name = "strokes")]
    public List<List<InPoint>> Strokes;
    [System.Runtime.Serialization.DataMember(Name = "language", IsRequired = false, EmitDefaultValue = false)]
    public string Language;
}

[System.Runtime.Serialization.DataContract]
internal sealed class OutResponse
{
    [System.Runtime.Serialization.DataMember(Name = "text", IsRequired = false, EmitDefaultValue = false)]
    public string Text;
    [System.Runtime.Serialization.DataMember(Name = "error", IsRequired = false, EmitDefaultValue = false)]
    public string Error;
}

internal static class InkRecognize
{
    /// <summary>
    /// Index passed to GetSystemMetrics for the digitizer metric; Main prints its raw integer value
    /// as text.
    /// </summary>
    private const int SM_DIGITIZER = 94;

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [STAThread]
    private static int Main(string[] args)
    {
        // `--pen` probe: report whether a digitizer is installed.
        if (args != null && args.Length > 0 && args[0] == "--pen")
        {
            try
            {
                int metric = GetSystemMetrics(SM_DIGITIZER);
                return Write(new OutResponse { Text = metric.ToString(CultureInfo.InvariantCulture) });
            }
            catch (Exception e)
            {
                return Write(new OutResponse { Error = "pen probe failed: " + e.Message });
            }
        }

        try
        {
            // Only the first line is read, so the whole request must be single-line JSON.
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return Write(new OutResponse { Error = "empty input" });

            InRequest req;
            try
            {
                var ser = new DataContractJsonSerializer(typeof(InRequest));
                using (var reader = new MemoryStream(Encoding.UTF8.GetBytes(line)))
                    req = (InRequest)ser.ReadObject(reader);
            }
            catch (Exception e)
            {
                // Only the exception's type name is reported, not its message.
                return Write(new OutResponse { Error = "bad json: " + e.GetType().Name });
            }

            if (req == null || req.Strokes == null || req.Strokes.Count == 0)
                return Write(new OutResponse { Error = "no strokes" });

            var ink = new Ink();
            foreach (var stroke in req.Strokes)
            {
                // Null or empty strokes are dropped. Coordinates become integers through
                // Math.Round, which rounds halves to even: X 10.5 gives 10 and 11.5 gives 12.
                if (stroke == null || stroke.Count == 0) continue;
                var pts = new Point[stroke.Count];
                for (int i = 0; i < stroke.Count; i++)
                    pts[i] = new Point((int)Math.Round(stroke[i].X),
                                        (int)Math.Round(stroke[i].Y));
                try { ink.CreateStroke(pts); }
                catch { /* skip a bad stroke, keep the rest */ }
            }
            // Tests the built ink rather than the request, catching input where every stroke was
            // empty or rejected by CreateStroke.
            if (ink.Strokes.Count == 0)
                return Write(new OutResponse { Error = "no usable strokes" });

            Recognizer recognizer;
            try
            {
                recognizer = PickRecognizer(req.Language);
            }
            catch (Exception e)
            {
                return Write(new OutResponse { Error = "no recognizer: " + e.Message });
            }

            RecognitionResult result;
            RecognitionStatus status;
            try
            {
                var ctx = recognizer.CreateRecognizerContext();
                ctx.Strokes = ink.Strokes;
                result = ctx.Recognize(out status);
            }
            catch (Exception e)
            {
                return Write(new OutResponse { Error = "recognize failed: " + e.Message });
            }
            // A status other than NoError is reported as an error even when a result object came
            // back.
            if (status != RecognitionStatus.NoError)
                return Write(new OutResponse { Error = "recognizer status: " + status });

            // A missing result is treated as success with empty text rather than as an error.
            if (result == null)
                return Write(new OutResponse { Text = "" });
            return Write(new OutResponse { Text = result.TopString ?? "" });
        }
        catch (Exception e)
        {
            // If even the fatal message cannot be written, exit code 2 is the only signal left.
            try { return Write(new OutResponse { Error = "fatal: " + e.Message }); }
            catch { return 2; }
        }
    }

    /// <summary>
    /// Matches the trimmed, lowercased language against each recognizer's LCIDs turned into culture
    /// names. For "en-GB", want is "en-gb" and primary is "en", so a recognizer whose cultures are
    /// "en-us" already matches through the "en-" prefix. The first recognizer in enumeration order
    /// with any match wins, even if an exact "en-gb" one comes later. LCIDs that CultureInfo
    /// rejects and recognizers that throw while listing languages are skipped. A blank language or
    /// no match falls back to the default recognizer.
    /// </summary>
    private static Recognizer PickRecognizer(string language)
    {
        var recognizers = new Recognizers();
        if (!string.IsNullOrWhiteSpace(language))
        {
            string want = language.Trim().ToLowerInvariant();
            string primary = want.Split('-')[0];
            foreach (Recognizer r in recognizers)
            {
                try
                {
                    foreach (short lcid in r.Languages)
                    {
                        string name;
                        try
                        {
                            name = new CultureInfo(lcid).Name.ToLowerInvariant();
                        }
                        catch { continue; }
                        if (name == want || name == primary
                            || name.StartsWith(primary + "-"))
                            return r;
                    }
                }
                catch { }
            }
        }
        return recognizers.GetDefaultRecognizer();
    }

    /// <summary>
    /// Null fields are left out because EmitDefaultValue is false, so a success line carries only
    /// "text" and a failure only "error". The constant 0 lets Main return Write's result directly
    /// as its exit code.
    /// </summary>
    private static int Write(OutResponse resp)
    {
        using (var ms = new MemoryStream())
        {
            var ser = new DataContractJsonSerializer(typeof(OutResponse));
            ser.WriteObject(ms, resp);
            Console.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
        }
        return 0;
    }
}
