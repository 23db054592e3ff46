using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using OpenTK.Audio;
using OpenTK.Audio.OpenAL;

namespace ElmeTro.Utility
{
    /// <summary>
    /// Easy to use cross-platform game sound player.
    /// </summary>
    public class GameSound
    {
        /// <summary>
        /// For the sound to work, this object must be alive (so, must be declared in static context).
        /// </summary>
        private static AudioContext s_context = null;
        /// <summary>
        /// Holds the asset folder with a trailing separator, or is empty, so file names are built
        /// as s_path + name + ".wav".
        /// </summary>
        private static string s_path = null;
        private static Thread s_thread;

        /// <summary>
        /// Caps the number of loaded instances per sound name for effects. Music always passes 1.
        /// </summary>
        private static readonly int MaxSounds = 3;

        private static bool s_musicEnabled = false;
        private static bool s_soundEnabled = false;
        private static string s_currentMusic = null;
        private static ALSound s_musicPlayer = null;

        /// <summary>
        /// One list of loaded instances per name. Idle instances are reused before a file is loaded
        /// again. The game thread and the sound thread both play and stop sounds, so they take
        /// turns on OpenAL and these lists under a lock on this dictionary.
        /// </summary>
        private static Dictionary<string, List<ALSound>> s_sound = new Dictionary<string, List<ALSound>>();
        /// <summary>
        /// Holds delayed callbacks keyed by delegate, each with the time after which the sound
        /// thread runs it once.
        /// </summary>
        private static Dictionary<Action, DateTime> s_checkActions = new Dictionary<Action, DateTime>();

        private static Queue<string> s_soundQueue = new Queue<string>();
        private static float s_musicVolume = 1.0f;
        private static float s_soundVolume = 1.0f;

        /// <summary>
        /// Whether the player has music enabled.
        /// </summary>
        public static bool MusicEnabled
        {
            get { return s_musicEnabled; }
            set
            {
                // Ignored until Init has created a context, so the flag stays false when audio is
                // unavailable.
                if (s_context == null) { return; }

                // PlayMusic returns at once when music is disabled, so the current track must be
                // stopped before the flag is cleared. Swapping these steps would leave it playing.
                if (!value)
                {
                    PlayMusic(null);
                }

                s_musicEnabled = value;
            }
        }

        /// <summary>
        /// Whether the player has sound enabled.
        /// </summary>
        public static bool SoundEnabled
        {
            get { return s_soundEnabled; }
            set
            {
                // Like MusicEnabled, this is ignored until Init has succeeded.
                if (s_context == null) { return; }

                s_soundEnabled = value;
            }
        }

        /// <summary>
        /// True if initialization succeeded, false if it did not. Do an audio check before using sound at all.
        /// </summary>
        public static bool Valid { get { return (s_context != null); } }

        /// <summary>
        /// Applied to an effect instance only when it is first loaded. A reused instance keeps the
        /// volume it was created with.
        /// </summary>
        public static float SoundVolume
        {
            get { return s_soundVolume; }
            set { s_soundVolume = value; }
        }
        /// <summary>
        /// Read when a track instance is created. Changing it does not alter music that is already
        /// loaded.
        /// </summary>
        public static float MusicVolume
        {
            get { return s_musicVolume; }
            set { s_musicVolume = value; }
        }

        /// <summary>
        /// Inits sound. Must be called for sound to work.
        /// </summary>
        public static bool Init(string path)
        {
            try
            {
                // Creating the context can throw when no audio device or OpenAL library is
                // present. That path leaves both flags false and Valid false.
                s_context = new AudioContext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error initing sound: " + e);
                s_soundEnabled = false;
                s_musicEnabled = false;
                return false; ;
            }

            // Null and empty both mean files are looked up relative to the working directory.
            s_path = path != null && path != "" ? path + Path.DirectorySeparatorChar : "";
            // The delegate is created once and reused on later Init calls. The flag that an
            // earlier Deinit set is cleared, or the new thread would end at once.
            if (s_threadStart == null)
            {
                s_threadStart = new ThreadStart(SoundThread);
            }
            s_finished = false;
            s_thread = new Thread(s_threadStart);
            s_thread.Start();

            return true;
        }

        volatile static bool s_finished = false;
        static ThreadStart s_threadStart;

        public static void Deinit()
        {
            if (s_context != null)
            {
                while (!s_finished)
                {
                    s_finished = true;
                }
                // Waits for SoundThread to finish its current pass and leave its loop before the
                // context it plays on goes.
                s_thread.Join();
                s_context.Dispose();
                // Dropping the lists leaves loaded instances to their finalizers, which delete the
                // OpenAL source and buffer.
                s_sound.Clear();
            }
        }

        /// <summary>
        /// Play a specific song.
        /// </summary>
        /// <param name="name">name of song to play</param>
        public static void PlayMusic(string name, Action<string> onPlayed = null)
        {
            lock (s_sound)
            {
                // Nothing plays, stops or changes while music is disabled, including PlayMusic(null).
                if (!s_musicEnabled) { return; }
                // Asking for the track that is already current does nothing, and passing null twice
                // does nothing either.
                if (s_currentMusic == name) { return; }

                if (s_musicPlayer != null)
                {
                    s_musicPlayer.Stop();
                }
                s_currentMusic = name;


                if (name == null)
                {
                    s_musicPlayer = null;
                    return;
                }

                // Tracks play unlooped. Repeating is done by the finish callback instead.
                s_musicPlayer = ProcessSound(name, false, 1, MusicVolume, () =>
                {
                    // Clearing the name first lets PlayMusic(name) pass the same-track check and
                    // restart the track. This callback runs on the sound thread once the duration
                    // has passed, and not at all if the track was stopped first.
                    s_currentMusic = null;
                    if (onPlayed == null)
                    {
                        PlayMusic(name);
                    }
                    else
                    {
                        onPlayed(name);
                    }
                });
            }
        }

        /// <summary>
        /// Only queues the name. Loading and playing happen on the sound thread, so this call
        /// returns without touching OpenAL.
        /// </summary>
        public static void PlaySound(string name)
        {
            if (!s_soundEnabled) { return; }
            if (name == null) { return; }
            lock (s_soundQueue)
            {
                s_soundQueue.Enqueue(name);
            }
        }

        /// <summary>
        /// Stops every playing instance of the name. An unknown name gets an empty list registered
        /// and nothing else happens.
        /// </summary>
        public static void StopSound(string name)
        {
            lock (s_sound)
            {
                List<ALSound> sounds;
                if (!s_sound.TryGetValue(name, out sounds))
                {
                    sounds = new List<ALSound>();
                    s_sound[name] = sounds;
                }

                for (int i = 0; i < sounds.Count; i++)
                {
                    if (sounds[i].Playing)
                    {
                        sounds[i].Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Play a sound (or music).
        /// </summary>
        /// <param name="name">name of sound (or music) to play</param>
        /// <param name="loop">loop the song?</param>
        /// <param name="maxSounds">maximum number of one sound allowed to play at one time.</param>
        static ALSound ProcessSound(string name, bool loop, int maxSounds, float volume, Action onFinished)
        {
            lock (s_sound)
            {
                List<ALSound> sounds;
                if (!s_sound.TryGetValue(name, out sounds))
                {
                    sounds = new List<ALSound>();
                    s_sound[name] = sounds;
                }

                //check for existing sounds already playing
                ALSound sound = null;
                // If several instances are idle, the last one in the list is picked.
                for (int i = 0; i < sounds.Count; i++)
                {
                    if (!sounds[i].Playing)
                    {
                        sound = sounds[i];
                    }
                }

                if (sound != null)
                {
                    sound.Play(onFinished);
                    return sound;
                }

                // A full list at this point means every instance is playing. With MaxSounds 3 and
                // three copies playing, a fourth request is dropped with a log line.
                if (sounds.Count >= maxSounds)
                {
                    Console.WriteLine("Already playing {0} instances of sound {1}. Skipping.", sounds.Count, name);
                    return null;
                }

                // A missing file logs an error and returns null, and the name keeps its empty list.
                if (File.Exists(s_path + name + ".wav"))
                {
                    sound = new ALSound(s_path + name + ".wav");
                }
                else
                {
                    sound = null;
                }

                if (sound == null)
                {
                    Console.Error.WriteLine("Failed to init sound " + name);
                    return null;
                }
                // Stored now and applied as gain on each Play.
                sound.Volume = volume;
                sounds.Add(sound);
                sound.Play(onFinished);
                return sound;
            }
        }
        //The sound thread uses a queue as a means to process the sounds to play in serial.
        //This is because we are using OpenTK.Audio.OpenAL and multiple threads cause a crash

        internal static void EnqueueAction(Action action, DateTime time)
        {
            lock (s_checkActions)
            {
                // Storing the same delegate again replaces its due time instead of adding a second
                // entry.
                s_checkActions[action] = time;
            }
        }

        static void SoundThread()
        {
            while (!s_finished)
            {
                if (s_soundQueue.Count > 0)
                {
                    int count = 0;
                    string[] sounds;

                    // The queue is copied out under the lock and played after the lock is
                    // released, so PlaySound callers never wait on file loading.
                    lock (s_soundQueue)
                    {
                        sounds = new string[s_soundQueue.Count];

                        while (s_soundQueue.Count > 0)
                        {
                            sounds[count++] = s_soundQueue.Dequeue();
                        }
                    }

                    for (int i = 0; i < count; i++)
                    {
                        ProcessSound(sounds[i], false, MaxSounds, SoundVolume, null);
                    }
                }
                // At most one due action runs per pass, so callbacks that fall due together fire
                // on successive passes.
                if (s_checkActions.Count > 0)
                {
                    Action action = null;
                    lock (s_checkActions)
                    {
                        foreach (KeyValuePair<Action, DateTime> act in s_checkActions)
                        {
                            if (act.Value < DateTime.Now)
                            {
                                action = act.Key;
                                // The break is required because removing an entry during foreach
                                // invalidates the Dictionary enumerator.
                                s_checkActions.Remove(action);
                                break;
                            }
                        }
                    }

                    if(action != null)
                    {
                        // Runs outside the lock, so the action may itself call EnqueueAction, as a
                        // music restart does through Play.
                        action();
                    }
                }
                // Sets the timing resolution: queued sounds and due callbacks can start up to
                // about 15 ms late.
                Thread.Sleep(15);
            }
        }

        /// <summary>
        /// Loads a wave/riff audio file.
        /// </summary>
        /// <param name="stream">
        /// A System.IO.Stream, containing the wave file to load.
        /// </param>
        /// <param name="channels">
        /// The number of channels in the wave file.
        /// 1 for mono or 2 for stereo.
        /// </param>
        /// <param name="bits">
        /// The number of bits per sample.
        /// Usually 8 or 16.
        /// </param>
        /// <param name="rate">
        /// The sampling rate, in samples per second (Hertz).
        /// Usually 8000, 22050 or 44100.
        /// </param>
        /// <returns>
        /// A <see cref="System.Byte">Byte[]</see>, containing the raw
        /// sample data for this wave file.
        /// </returns>
        internal static byte[] LoadWave(Stream stream, out int channels, out int bits, out int rate, out int format)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            using (BinaryReader reader = new BinaryReader(stream))
            {
                // RIFF header
                string signature = new string(reader.ReadChars(4));
                if (signature != "RIFF")
                    throw new NotSupportedException("Specified stream is not a wave file.");

                // Read only to move past the RIFF size field. Its value is not checked.
                int riff_chunck_size = reader.ReadInt32();

                string format_signature = new string(reader.ReadChars(4));
                if (format_signature != "WAVE")
                    throw new NotSupportedException("Specified stream is not a wave file.");

                int block_align = 0;
                int data_chunk_size = 0;

                format = 0;
                channels = 0;
                rate = 0;
                bits = 0;

                // Scan all tags
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // Read tag and data size
                    string tag = new string(reader.ReadChars(4));
                    int chuck_size = reader.ReadInt32();
                    // Chunks are walked in order until the data chunk. Any other chunk, and any
                    // extra bytes at the end of fmt, are skipped by seeking to end_of_chunk.
                    long end_of_chunk = reader.BaseStream.Position + chuck_size;

                    if (tag == "fmt ")
                    {
                        #region Read the format tag

                        // ----------------------------------------------------
                        // Read format tag
                        // ----------------------------------------------------
                        /*AudioFormat*/
                        format = reader.ReadInt16();
                        // ----------------------------------------------------
                        // Read number of channels
                        // ----------------------------------------------------
                        /*NumChannels*/
                        channels = reader.ReadInt16();
                        // ----------------------------------------------------
                        // Read sample rate
                        // ----------------------------------------------------
                        /*SampleRate*/
                        rate = reader.ReadInt32();

                        // ----------------------------------------------------
                        // Read bytes/second
                        // ----------------------------------------------------
                        /*ByteRate*/
                        int bytes_per_second = reader.ReadInt32();

                        // ----------------------------------------------------
                        // Read block align
                        // ----------------------------------------------------
                        /* BlockAlign */
                        block_align = reader.ReadInt16();

                        // ----------------------------------------------------
                        // Read bits per sample
                        // ----------------------------------------------------
                        /*BitsPerSample*/
                        bits = reader.ReadInt16();

                        #endregion
                    }
                    else if (tag == "data")
                    {
                        data_chunk_size = chuck_size;
                        // Leaving the loop here keeps the stream at the first sample byte, which
                        // the reads below rely on.
                        break;
                    }

                    // Seek to next tag
                    reader.BaseStream.Position = end_of_chunk;
                }


                // A file that lacks an fmt chunk or a data chunk fails here instead of returning
                // empty audio.
                if (channels == 0 || rate == 0 || bits == 0 || data_chunk_size == 0)
                {
                    throw new NotSupportedException("Invalid wave file");
                }

                // Format 2 is Microsoft ADPCM and is decoded to 16-bit PCM, so bits says 16. Every
                // other format code is returned as raw bytes. Leaving the using block also closes
                // the stream.
                if (format == 2)
                {
                    bits = 16;
                    return MSADPCMToPCM.MSADPCM_TO_PCM(reader, (short)channels, (short)block_align, data_chunk_size);
                }
                else
                {
                    return reader.ReadBytes(data_chunk_size);
                }
            }
        }

        /// <summary>
        /// Retrieves the sound format based on the specified number of channels
        /// and bits per channel.
        /// </summary>
        /// <param name="channels">
        /// The number of channels. Must be 1 or 2.
        /// </param>
        /// <param name="bits">
        /// The number of bits per channel.
        /// </param>
        /// <returns>
        /// The appropriate <see cref="OpenTK.Audio.OpenAL.ALFormat">ALFormat</see>.
        /// </returns>
        internal static ALFormat GetSoundFormat(int channels, int bits, int format)
        {
            switch (channels)
            {
                // Any bit depth other than 8 maps to a 16-bit format. Channel counts other than 1
                // or 2 throw.
                case 1: return bits == 8 ? ALFormat.Mono8 : ALFormat.Mono16;
                case 2: return bits == 8 ? ALFormat.Stereo8 : ALFormat.Stereo16;
                default: throw new NotSupportedException("The specified sound format is not supported.");
            }
        }


        internal class ALSound
        {

            public ALSound(string filename)
            {
                m_buffer = AL.GenBuffer();
                m_source = AL.GenSource();

                int channels, bits_per_sample, sample_rate, format;
                byte[] sound_data = LoadWave(
                    File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read),
                    out channels, out bits_per_sample, out sample_rate, out format);

                AL.BufferData(m_buffer, GetSoundFormat(channels, bits_per_sample,format), sound_data, sound_data.Length, sample_rate);
                AL.Source(m_source, ALSourcei.Buffer, m_buffer);
                // Counts sample frames as bytes * 8 / (channels * bits). For example, 88200 bytes
                // of 16-bit stereo give 88200 * 8 / 32 = 22050 frames.
                long length_in_samples = sound_data.Length * 8 / (channels * bits_per_sample);

                // Gives the duration in milliseconds: 22050 frames at 22050 Hz come to 1000 ms.
                m_duration = length_in_samples * 1000 / sample_rate;

            }

            public float Volume
            {
                get
                {
                    return m_volume;
                }
                set
                {
                    m_volume = value;
                }
            }

            public long Duration
            {
                get { return m_duration; }
            }

            public bool Playing
            {
                get
                {
                    int value;
                    AL.GetSource(m_source, ALGetSourcei.SourceState, out value);
                    return value == (int)ALSourceState.Playing;
                }
            }

            static byte[] reverse(byte[] data)
            {
                Array.Reverse(data);
                return data;
            }

            int m_buffer, m_source;
            long m_duration;
            bool m_stopped = true;
            float m_volume = 1;

            public void Play(Action finishedPlaying)
            {
                AL.Source(m_source, ALSourcef.Gain, m_volume);
                // Rewinding to byte 0 makes a reused instance start from the beginning.
                AL.Source(m_source, ALSourcei.ByteOffset, 0);
                AL.SourcePlay(m_source);
                m_stopped = false;

                if (finishedPlaying != null)
                {
                    EnqueueAction(() =>
                    {
                        // A Stop before the due time suppresses the callback, unless Play is
                        // called again before the callback fires.
                        if (finishedPlaying != null && !m_stopped)
                        {
                            finishedPlaying();
                        }
                    }, DateTime.Now.AddMilliseconds(m_duration));
                }
            }

            public void Stop()
            {
                AL.SourceStop(m_source);
                m_stopped = true;
            }

            ~ALSound()
            {
                // Frees the OpenAL source and buffer when the instance is collected.
                AL.DeleteSource(m_source);
                AL.DeleteBuffer(m_buffer);
            }
        }
        internal class MSADPCMToPCM
        {
            /// <summary>
            /// Step-size multipliers in 1/256 units, indexed by the raw 4-bit nibble from 0 to 15.
            /// </summary>
            private static readonly int[] AdaptionTable = new int[] {
                230, 230, 230, 230, 307, 409, 512, 614,
                768, 614, 512, 409, 307, 230, 230, 230
            };

            /// <summary>
            /// Predictor coefficient pairs in 1/256 units. A block's predictor byte indexes both
            /// tables and must be 0 to 6.
            /// </summary>
            private static readonly int[] AdaptCoeff_1 = new int[] {
                256, 512, 0, 192, 240,
                460, 392
            };

            private static readonly int[] AdaptCoeff_2 = new int[] {
                0, -256, 0, 64, 0,
                -208, -232
            };

            private static void getNibbleBlock(byte block, byte[] nibbleBlock)
            {
                // The high nibble is decoded first. In stereo it belongs to the left channel.
                nibbleBlock[0] = (byte)(block >> 4);
                nibbleBlock[1] = (byte)(block & 0xF);
            }

            private static short calculateSample(
                byte nibble,
                byte predictor,
                ref short sample_1,
                ref short sample_2,
                ref short delta
            )
            {
                sbyte snibble = (sbyte)nibble;
                // Sign-extends the 4-bit code to the range -8 to 7. For example, nibble 0xC (12)
                // becomes 12 - 16 = -4.
                if ((snibble & 0x8) == 0x8)
                {
                    snibble -= (0x10); // Keep it signed!
                }
                // Predicts from the two previous samples. Predictor 1 gives 512/256 * s1 - 256/256
                // * s2, which is 2*s1 - s2.
                int calc_sample = (
                    (sample_1 * AdaptCoeff_1[predictor]) +
                    (sample_2 * AdaptCoeff_2[predictor])
                ) / 256;
                calc_sample += (snibble * delta);
                short output;
                // Clamps to the 16-bit range, so loud peaks saturate instead of wrapping.
                if (calc_sample < short.MinValue)
                {
                    output = short.MinValue;
                }
                else if (calc_sample > short.MaxValue)
                {
                    output = short.MaxValue;
                }
                else
                {
                    output = (short)calc_sample;
                }

                sample_2 = sample_1;
                sample_1 = output;

                // The step adapts using the unsigned nibble, with 16 as the floor. With delta 100,
                // nibble 0 gives 230 * 100 / 256 = 89, and nibble 8 gives 768 * 100 / 256 = 300.
                delta = (short)((AdaptionTable[nibble] * delta) / 256);
                if (delta < 16)
                {
                    delta = 16;
                }
                return output;
            }
            public static byte[] MSADPCM_TO_PCM(
                BinaryReader Source,
                short numChannels,
                short blockAlign,
                int size
            )
            {
                // For converting MSADPCM chunks to blockAlign * 2 PCM chunks
                byte[] nibbleBlock = new byte[2];

                // The whole decoded output is built in memory. ToArray still works after the
                // stream is closed.
                MemoryStream output = new MemoryStream();
                BinaryWriter Result = new BinaryWriter(output);

                long start = Source.BaseStream.Position;
                long length = size;

                // Mono channel handling
                if (numChannels == 1)
                {
                    // Decodes whole blocks until size bytes of the source have been consumed.
                    while (Source.BaseStream.Position - start < length)
                    {
                        // MSADPCMBLOCK Header
                        byte predictor = Source.ReadByte();
                        short delta = Source.ReadInt16();

                        // The 7-byte header holds the predictor, delta and two samples. sample_2
                        // is the older sample, so it is written first.
                        short sample_1 = Source.ReadInt16();
                        short sample_2 = Source.ReadInt16();

                        // First two samples
                        Result.Write(sample_2);
                        Result.Write(sample_1);

                        // Each byte after the header yields two samples. With blockAlign 256, a
                        // block gives 2 + 249 * 2 = 500 samples.
                        for (int i = 0; i < blockAlign - 7; i++)
                        {
                            getNibbleBlock(Source.ReadByte(), nibbleBlock);
                            for (int j = 0; j < 2; j++)
                            {
                                Result.Write(calculateSample(
                                    nibbleBlock[j],
                                    predictor,
                                    ref sample_1,
                                    ref sample_2,
                                    ref delta
                                ));
                            }
                        }
                    }
                }
                else if (numChannels == 2)
                {
                    while (Source.BaseStream.Position - start < length)
                    {
                        // MSADPCMBLOCK Header
                        byte predictor_L = Source.ReadByte();
                        // The 14-byte stereo header interleaves each field for left and right.
                        byte predictor_R = Source.ReadByte();

                        short delta_L = Source.ReadInt16();
                        short delta_R = Source.ReadInt16();

                        short sample1_L = Source.ReadInt16();
                        short sample1_R = Source.ReadInt16();
                        short sample2_L = Source.ReadInt16();
                        short sample2_R = Source.ReadInt16();

                        // First two samples
                        Result.Write(sample2_L);
                        Result.Write(sample2_R);
                        Result.Write(sample1_L);
                        Result.Write(sample1_R);

                        // Each byte yields one left and one right sample, written interleaved.
                        // With blockAlign 512, a block gives 2 + 498 = 500 frames.
                        for (int i = 0; i < blockAlign - 14; i++)
                        {
                            getNibbleBlock(Source.ReadByte(), nibbleBlock);
                            Result.Write(
                                calculateSample(
                                    nibbleBlock[0],
                                    predictor_L,
                                    ref sample1_L,
                                    ref sample2_L,
                                    ref delta_L
                                )
                            );
                            Result.Write(
                                calculateSample(
                                    nibbleBlock[1],
                                    predictor_R,
                                    ref sample1_R,
                                    ref sample2_R,
                                    ref delta_R
                                )
                            );
                        }
                    }
                }
                else
                {
                    // Other channel counts return null instead of throwing.
                    Console.WriteLine("MSADPCM WAVEDATA IS NOT MONO OR STEREO!");
                    Result.Close();
                    output.Close();
                    return null;
                }

                Result.Close();
                output.Close();
                return output.ToArray();
            }
        }
    }
}
