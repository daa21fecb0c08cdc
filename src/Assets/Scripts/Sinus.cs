/*
 * Generates sine tones inside Unity's audio filter callback. In binaural mode, the left and right
 * tones sit half of BinauralFrequency below and above BaseFrequency; for example, 440 and 20 give
 * 430 Hz and 450 Hz. In isochronic mode, the amplitude is multiplied by a sine at
 * BinauralFrequency.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Sinus : MonoBehaviour
{
	public double BaseFrequency = 440;
	public double BinauralFrequency = 20;    
    public double gain = 0.05;   
    public bool useBinaureals = true;
    public bool useIsochronics = false;

    private double sampling_frequency = 48000;
    private double incrementIso;
    private double phaseIso = 0.0;

    private double incrementLeft;
    private double phaseLeft = 0.0;

    private double incrementRight;
    private double phaseRight = 0.0;
    public float Intensity = 1.0f;

    void Awake()
    {
        // Uses the real output rate so the phase increments produce the intended pitch.
        sampling_frequency = AudioSettings.outputSampleRate;
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        double baseFrequencyLeft = BaseFrequency;
        double baseFrequencyRight = BaseFrequency;
        if (useBinaureals) {
            baseFrequencyLeft = BaseFrequency - (BinauralFrequency / 2);
            baseFrequencyRight = BaseFrequency + (BinauralFrequency / 2);
        }
        
        // gain × Intensity is capped at 1.
        double clampedGain = gain * Intensity;
        if (clampedGain > 1) {
            clampedGain = 1;
        }
        double finalGain = clampedGain;
        
        incrementLeft = baseFrequencyLeft * 2 * Math.PI / sampling_frequency;
        incrementRight = baseFrequencyRight * 2 * Math.PI / sampling_frequency;
        incrementIso = BinauralFrequency * 2 * Mathf.PI / sampling_frequency;
        // Samples are interleaved, so i steps one frame at a time. Channels past the second are
        // left as they came.
        for (int i = 0; i < data.Length; i += channels)
        {
            phaseLeft += incrementLeft;
            phaseRight += incrementRight;
            phaseIso += incrementIso;

            if (useIsochronics) {
                // The isochronic factor goes negative for half of each cycle, which flips the sign
                // of the tone.
                finalGain = clampedGain*(Math.Sin(phaseIso));
            }
            
            // this is where we copy audio data to make them “available” to 
            //Unity
            data[i] = (float)(finalGain * Math.Sin(phaseLeft));            
            if (channels > 1) {
                data[i+1] = (float)(finalGain * Math.Sin(phaseRight));
            }

            
            // Wrapping keeps the phase small, which preserves sine precision over long playback.
            if (phaseLeft > 2 * Math.PI)
            {
                phaseLeft -= 2 * Math.PI;
            }
            if (phaseRight > 2 *Math.PI) {
                phaseRight -= 2 * Math.PI;
            }
        }
    }
}
