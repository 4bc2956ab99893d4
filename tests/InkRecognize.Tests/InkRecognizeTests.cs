/*
 * Tests InkRecognize.exe from the test output folder by running it under mono, writing one request
 * line to its standard input and comparing its trimmed output with an expected JSON line. Each run
 * also requires exit code 0, so errors must come back as JSON answers. Recognizer choice is tested
 * without a process, by loading the same exe through reflection and calling its non-public static
 * PickRecognizer.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Ink;
using Xunit;

public class InkRecognizeTests
{
    private static readonly string Exe =
        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "InkRecognize.exe");

    /// <summary>Starts the program under mono as its callers do and returns the line it answers.</summary>
    private static string Run(string input, string args = "", string digitizer = null)
    {
        var start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        if (digitizer != null) start.EnvironmentVariables["SM_DIGITIZER"] = digitizer;
        using (var process = Process.Start(start))
        {
            process.StandardInput.WriteLine(input);
            // Closing stdin ends the input, and reading all of stdout before WaitForExit keeps a
            // full output pipe from blocking the child.
            process.StandardInput.Close();
            string answer = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return answer;
        }
    }

    [Fact]
    public void RecognizesStrokesLeftToRight()
    {
        const string loop = "[{\"x\":10,\"y\":10},{\"x\":20,\"y\":10},{\"x\":20,\"y\":20},{\"x\":10,\"y\":20},{\"x\":10,\"y\":11}]";
        const string line = "[{\"x\":0,\"y\":0,\"t\":0},{\"x\":0,\"y\":20,\"t\":5}]";
        // The loop spans x 10 to 20, and its ends are 1 apart, within a quarter of its size of 10,
        // so it reads as 'o'. The line is at x 0, so it sorts first, and with height 20 against
        // width 0 it reads as 'l'.
        Assert.Equal("{\"text\":\"lo\"}", Run("{\"strokes\":[" + loop + "," + line + "]}"));
    }

    [Theory]
    [InlineData("", "empty input")]
    [InlineData("{\"strokes\":", "bad json: SerializationException")]
    [InlineData("{\"language\":\"en\"}", "no strokes")]
    [InlineData("{\"strokes\":[[],null]}", "no usable strokes")]
    public void AnswersErrorsAsJson(string request, string error)
    {
        Assert.Equal("{\"error\":\"" + error + "\"}", Run(request));
    }

    [Theory]
    [InlineData("de-DE", 1031)]
    [InlineData("DE", 1031)]
    [InlineData("de-AT", 1031)]
    [InlineData("fr-FR", 1033)]
    public void PicksRecognizerByLanguage(string language, short lcid)
    {
        var pick = Assembly.LoadFrom(Exe).GetType("InkRecognize")
            .GetMethod("PickRecognizer", BindingFlags.NonPublic | BindingFlags.Static);
        var recognizer = (Recognizer)pick.Invoke(null, new object[] { language });
        Assert.Equal(new[] { lcid }, recognizer.Languages);
    }

    [Fact]
    public void PenProbeReportsDigitizerMetric()
    {
        // The "197" value is passed as the SM_DIGITIZER variable, and the answer is expected to
        // echo it as the text.
        Assert.Equal("{\"text\":\"197\"}", Run("", "--pen", "197"));
    }
}
