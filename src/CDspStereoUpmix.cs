using UnityEngine;

/// <summary>
/// Spreads a stereo signal into centre and surround channels in place for 4, 5 or 6 channel
/// outputs.
/// </summary>
public class CDspStereoUpmix : MonoBehaviour
{
    // Channel layouts, each channel with a specific name.
    enum Ch5 { Left = 0, Right, Center, SurroundLeft, SurroundRight }
    enum Ch6 { Left = 0, Right, Center, Lfe, SurroundLeft, SurroundRight }
    enum Ch4 { Left = 0, Right, SurroundLeft, SurroundRight }

    // Adjustable parameters for each channel (global volume and gains for the different directions).
    public float vol = 0.9f;
    public float volFC = 0.5f;
    public float gain_FC = 0.5f;
    public float gain_S = 0.9f;
    public float lfe = 1.0f;

    void OnAudioFilterRead(float[] data, int channels)
    {
        // Layouts are tried from widest to narrowest so 6 channel output uses the layout with an
        // LFE slot.
        if ( channels >= (int)Ch6.SurroundRight + 1 )
        {
            for (int i = 0; i < data.Length; i += channels)
            {
                // Front sound volume adjustment.
                data[i] *= vol;
                data[i + 1] *= vol;

                // Upmix center = (L+R)* gain.
                data[i + (int)Ch6.Center] = (data[i] + data[i + 1]) * gain_FC;

                // Downmix surround * gain.
                data[i + (int)Ch6.SurroundLeft] = data[i] * gain_S;
                data[i + (int)Ch6.SurroundRight] = data[i + 1] * gain_S;
            }
        }
        else if ( channels >= (int)Ch5.SurroundRight + 1 )
        {
            for (int i = 0; i < data.Length; i += channels)
            {
                // Front sound volume adjustment.
                data[i] *= vol;
                data[i + 1] *= vol;

                // Upmix center = (L+R)* gain.
                data[i + (int)Ch5.Center] = (data[i] + data[i + 1]) * gain_FC;

                // Downmix surround * gain.
                data[i + (int)Ch5.SurroundLeft] = data[i] * gain_S;
                data[i + (int)Ch5.SurroundRight] = data[i + 1] * gain_S;
            }
        }
        else if ( channels >= (int)Ch4.SurroundRight + 1 )
        {
            for (int i = 0; i < data.Length; i += channels)
            {
                // Front sound volume adjustment.
                data[i] *= vol;
                data[i + 1] *= vol;

                // Downmix surround * gain.
                data[i + (int)Ch4.SurroundLeft] = data[i] * gain_S;
                data[i + (int)Ch4.SurroundRight] = data[i + 1] * gain_S;
            }
        }
    }
}
