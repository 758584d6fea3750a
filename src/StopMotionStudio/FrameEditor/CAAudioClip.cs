/*
 * Holds one audio clip's settings: source file name, frame range, duration, volume, type, fades,
 * effect and pitch. It converts them to and from a string-keyed dictionary. The dictionary
 * constructor reads the same keys that Encode writes, so the two must change together. Encode
 * leaves out fade, effect and pitch entries while they are zero, and the constructor then leaves
 * those properties at zero. Only the Duration setter raises PropertyChanged, so bound views see
 * changes to Duration alone.
 */
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Windows.Storage;

namespace StopMotionStudio.FrameEditor
{
    public sealed class CAAudioClip : CAInterfaceSerializable, INotifyPropertyChanged
    {
        // Inhalt
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public enum AudioClipType
        {
            SoundEffect,
            Recording,
            BackgroundMusic,
            Video
        }
        public string Path;
        public StorageFile file { get; set; }
        public short[] WaveformData { get; set; }

        public AudioClipType Type;
        public int Begin;           // In frames
        /// <summary>
        /// End and _duration start at -1 until a dictionary or a caller sets them, and Encode
        /// writes them unchanged, so -1 round-trips through serialization.
        /// </summary>
        public int End = -1;           // In frames
        private int _duration = -1;
        public string FileName;
        public double Volume = 1.0;
        public string Name { get; set; }
        public int Duration
        {
            get => _duration;
            set
            {
                // Comparing first means that assigning the current value again raises no
                // PropertyChanged event.
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged(); // <-- löst UI-Update aus
                }
            }
        }
        public string FileNameForRenderedAudio
        {
            get
            {
                string baseName = CAFileManager.GetBaseName(FileName);
                // Effect 2 and Pitch 120.4 give "rendered_<base>_e2_p120.wav", where <base> is
                // whatever GetBaseName returns for FileName. Pitch is rounded, so for example
                // 120.4 and 119.6 share a file name.
                return $"rendered_{baseName}_e{Effect}_p{(int)Math.Round(Pitch)}.wav";
            }
        }

        public bool HasRenderedAudio
        {
            // True when any effect is set or the pitch magnitude exceeds 50: Pitch -60 gives true,
            // while Pitch 30 with Effect 0 gives false.
            get { return Effect != 0 || Math.Abs(Pitch) > 0.0 + 50.0; }
        }

        // Audio effects
        public int FadeIn { get; set; }
        public int FadeOut { get; set; }
        public int Effect { get; set; }

        // Pitch
        public double Pitch { get; set; }

        // In which slot of the timeline is the the audio clip stored.
        public int TimeIndexInAudioTrack = 0;

        // Methods
        public CAAudioClip()
        {
        }

        /// <summary>
        /// Every key is optional, and a missing key leaves its field at the default. Numeric values
        /// must be boxed as exactly int or double, or the unboxing casts throw
        /// InvalidCastException; NAME and FILE become null if they are not strings.
        /// </summary>
        public CAAudioClip(Dictionary<string, object> dict)
        {
            if (dict.ContainsKey("NAME")) Name = dict["NAME"] as string;
            if (dict.ContainsKey("FILE")) FileName = dict["FILE"] as string;
            if (dict.ContainsKey("START")) Begin = (int)dict["START"];
            if (dict.ContainsKey("STOP")) End = (int)dict["STOP"];
            if (dict.ContainsKey("VOLUME")) Volume = (double)dict["VOLUME"];
            if (dict.ContainsKey("DURATION")) Duration = (int)dict["DURATION"];
            if (dict.ContainsKey("TYPE"))
            {
                object type = dict["TYPE"];
                // A TYPE that is not a boxed int is ignored, and Type stays SoundEffect.
                if (type is int)
                {
                    int data = (int)type;
                    Type = (AudioClipType)data;
                }
            }
            if (dict.ContainsKey("FADE_IN"))
            {
                FadeIn = (int)dict["FADE_IN"];
                // Negative stored fade and effect values are clamped to zero.
                FadeIn = Math.Max(FadeIn, 0);
            }
            if (dict.ContainsKey("FADE_OUT"))
            {
                FadeOut = (int)dict["FADE_OUT"];
                FadeOut = Math.Max(FadeOut, 0);
            }
            if (dict.ContainsKey("EFFECT"))
            {
                Effect = (int)dict["EFFECT"];
                Effect = Math.Max(Effect, 0);
            }
            if (dict.ContainsKey("PITCH"))
            {
                Pitch = (double)dict["PITCH"];
            }
        }

        /// <summary>
        /// Fade, effect and pitch are added only when they are non-zero; the constructor reads a
        /// missing key back as zero, so the round trip keeps the same values.
        /// </summary>
        public Dictionary<string, object> Encode()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("NAME", Name);
            result.Add("FILE", FileName);
            result.Add("START", Begin);
            result.Add("STOP", End);
            result.Add("VOLUME", Volume);
            result.Add("DURATION", Duration);
            result.Add("TYPE", (int)Type);
            if (FadeIn > 0) result.Add("FADE_IN", FadeIn);
            if (FadeOut > 0) result.Add("FADE_OUT", FadeOut);
            if (Effect != 0) result.Add("EFFECT", Effect);
            if (Pitch != 0.0) result.Add("PITCH", Pitch);

            return result;
        }
    }
}
