namespace CYRINO.Contracts.Helpers;

/// <summary>
/// The platform-neutral notification sounds, generated in code rather than sound files so
/// every implementation plays the same 16-bit 22.05 kHz mono sample data.
/// Tones with an exponential decay and a short fade in so they never click.
/// </summary>
public static class SoundHelpers
{
    /// <summary>A fill: a short rising C6 then G6 chime.</summary>
    public static byte[] CreateFillChime(int sampleRate = 22050)
    {
        List<short> samples = new();
        AddTone(samples, sampleRate, 1046.5, 0.09);
        AddTone(samples, sampleRate, 1568.0, 0.17);
        return ToWav(samples, sampleRate);
    }

    /// <summary>An alarm: two high-low pairs (the price alert sound).</summary>
    public static byte[] CreateAlarm(int sampleRate = 22050)
    {
        List<short> samples = new();
        for (int repeat = 0; repeat < 2; repeat++)
        {
            AddTone(samples, sampleRate, 880.0, 0.13);
            AddTone(samples, sampleRate, 659.3, 0.13);
            AddSilence(samples, sampleRate, 0.08);
        }
        return ToWav(samples, sampleRate);
    }

    /// <summary>A calmer two-note chime for new market news - noticeable but not an alarm.</summary>
    public static byte[] CreateNewsChime(int sampleRate = 22050)
    {
        List<short> samples = new();
        AddTone(samples, sampleRate, 1318.5, 0.12); // E6
        AddTone(samples, sampleRate, 987.8, 0.22); // B5
        return ToWav(samples, sampleRate);
    }

    /// <summary>
    /// Writes the standard 44-byte RIFF/WAVE header for 16-bit mono PCM, then the samples
    /// little-endian.
    /// </summary>
    public static byte[] ToWav(IReadOnlyList<short> samples, int sampleRate)
    {
        // Two bytes per 16-bit sample.
        int dataSize = samples.Count * 2;
        using MemoryStream stream = new(44 + dataSize);
        using BinaryWriter writer = new(stream, System.Text.Encoding.ASCII);
        writer.Write("RIFF"u8);
        // RIFF size counts everything after this field: the 36 remaining header bytes plus the
        // data.
        writer.Write(36 + dataSize);
        writer.Write("WAVE"u8);
        writer.Write("fmt "u8);
        writer.Write(16);
        writer.Write((short)1); // PCM
        writer.Write((short)1); // mono
        writer.Write(sampleRate);
        // Byte rate is sampleRate × 2 bytes per frame; the next field is that frame size of 2.
        writer.Write(sampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(dataSize);
        foreach (short sample in samples)
            writer.Write(sample);
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>
    /// Fractional samples are cut, e.g. 0.08 s at 22050 Hz gives 1764 zero samples.
    /// </summary>
    private static void AddSilence(List<short> samples, int sampleRate, double seconds)
        => samples.AddRange(new short[(int)(sampleRate * seconds)]);

    private static void AddTone(List<short> samples, int sampleRate, double hz, double seconds)
    {
        int count = (int)(sampleRate * seconds);
        // A 5 ms linear ramp, about 110 samples at 22050 Hz.
        double fade = sampleRate * 0.005;
        for (int index = 0; index < count; index++)
        {
            // The decay reaches e^-4, about 2% of full, at the tone's end whatever its length.
            double envelope = Math.Min(1.0, index / fade) * Math.Exp(-4.0 * index / count);
            // Scaled to 0.35 of full scale, so the cast to short never overflows.
            double value = Math.Sin(2.0 * Math.PI * hz * index / sampleRate) * envelope * 0.35;
            samples.Add((short)(value * short.MaxValue));
        }
    }
}
