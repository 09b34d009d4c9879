/*
 * Turns live audio into eight band levels and sends them to a PanelDevice while that device is in
 * mode 3. Audio comes either from a WASAPI loopback capture of a speaker (4-byte samples) or from
 * a WaveIn microphone (16-bit mono at 44100 Hz), as chosen by sampleBytes. Start creates the
 * chosen capture and starts a 200 ms timer. Capture callbacks fill one of two
 * BufferedWaveProviders, and each tick reads a filled one, runs an FFT and averages the selected
 * bins over the last four ticks. Stop halts capture and the timer and clears that history, and
 * ChangeSpeakerLoopback rebuilds the capture around a Stop/Start pair.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Windows.Forms;

namespace GLOW2
{
    class AudioSpectrum
    {
        private PanelDevice device;

        public AudioSpectrum()
        {
            device = new PanelDevice(0xff00, 524);
            timer = new Timer();
            // Each 200 ms tick consumes at most one filled buffer. The timer starts disabled and
            // runs only between Start and Stop.
            timer.Interval = 200;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Enabled = false;
            // Rows are the eight bands and columns hold the last four readings, written in turn
            // through qIndex.
            queue = new int[8, 4];
            band = new int[8];
            InitDeviceList();
        }

        ~AudioSpectrum()
        {
            // When the object is finalized, the timer and any capture that is still recording are
            // stopped.
            timer.Stop();
            if (wi != null)
                wi.StopRecording();
            if (micWi != null)
                micWi.StopRecording();
        }

        public int GetSpeakerIndex()
        {
            return speakerIndex;
        }

        private void InitDeviceList()
        {
            // Lists the active render endpoints and finds the default one among them. If there is
            // no default endpoint or none is active, it returns early, leaving devices empty or
            // the microphone list and selection state untouched.
            int index = 0;
            devices = new Collection<MMDevice>();
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

            if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Console))
                return;

            // Setup speakers.
            MMDevice defaultEndpoint = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            deviceCol = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            foreach (MMDevice d in deviceCol)
            {
                devices.Add(d);
                // Endpoints are matched by ID, so speakerIndex becomes the default speaker's
                // position in devices and deviceCol.
                if (d.ID == defaultEndpoint.ID)
                    speakerIndex = index;
                index++;
            }

            if (index == 0)
                return;

            // Setup microphones.
            micDevices = new Collection<WaveInCapabilities>();
            if (WaveIn.DeviceCount > 0)
            {
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                    micDevices.Add(WaveIn.GetCapabilities(i));
            }

            // A value of -1 matches no real index, so the next InitWasapiLoopback or InitMicDevice
            // call rebuilds its capture.
            lastDeviceSelect = -1;
            lastMicSelect = -1;
            sampleBytes = 4;
        }

        private void RecalculateBandIndex()
        {
            for (int b = 0; b < 8; b++)
            {
                // Converts each frequency in defaultBand into an FFT bin of a 2048-point
                // transform, truncating the result. For example, on the microphone path 63 * 2048
                // / 44100 = 2.92 gives bin 2, and 1100 gives bin 51. The loopback path also
                // divides by twice the capture's sample rate.
                if (sampleBytes == 4)
                    band[b] = defaultBand[b] * SAMPLE_SIZE / (wi.WaveFormat.SampleRate * 2);
                else
                    band[b] = defaultBand[b] * SAMPLE_SIZE / micWi.WaveFormat.SampleRate;
            }
        }

        private void InitWasapiLoopback(int index)
        {
            if (devices.Count == 0)
                return;

            // The capture is rebuilt only when the index changes, so repeated Start calls reuse
            // the existing WasapiLoopbackCapture.
            if (lastDeviceSelect != index)
            {
                lastDeviceSelect = index;

                if (wi != null)
                    wi.Dispose();
                wi = new WasapiLoopbackCapture(deviceCol[index]);

                wi.DataAvailable += new EventHandler<WaveInEventArgs>(wi_DataAvailable);

                bwp = new BufferedWaveProvider[2];
                for (int i = 0; i < 2; i++)
                {
                    bwp[i] = new BufferedWaveProvider(wi.WaveFormat);
                    // 2048 samples times 4 bytes gives 8192 bytes per buffer. Data that arrives
                    // beyond this is dropped rather than raising an error.
                    bwp[i].BufferLength = SAMPLE_SIZE * sampleBytes;
                    bwp[i].DiscardOnBufferOverflow = true;
                }
                RecalculateBandIndex();
            }
        }

        private void InitMicDevice(int index)
        {
            if (lastMicSelect != index)
            {
                micWi = new WaveIn();
                // The mic index is recorded at the same moment it is applied, which suppresses
                // rebuilding for the same index.
                micWi.DeviceNumber = lastMicSelect = index;
                micWi.DataAvailable += new EventHandler<WaveInEventArgs>(wi_DataAvailable);
                micWi.WaveFormat = new WaveFormat(44100, 1);
                // At 44100 Hz, a 46 ms buffer is about 2028 samples, close to the 2048 samples
                // read per tick.
                micWi.BufferMilliseconds = 46;

                bwp = new BufferedWaveProvider[2];
                
                for (int i = 0; i < 2; i++)
                {
                    bwp[i] = new BufferedWaveProvider(micWi.WaveFormat);
                    bwp[i].BufferLength = SAMPLE_SIZE * sampleBytes;
                    bwp[i].DiscardOnBufferOverflow = true;
                }
                RecalculateBandIndex();
            }
        }

        private void wi_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Fills a buffer only when the consumer has caught up (inToggle == outToggle). It then
            // flips inToggle, and all further callbacks are dropped until UpdateSpectrum has read
            // that buffer.
            if (inToggle == outToggle)
            {
                bwp[inToggle].AddSamples(e.Buffer, 0, e.BytesRecorded);

                inToggle ^= 1;
            }
        }

        public int[] UpdateSpectrum()
        {
            int maxBuffer = SAMPLE_SIZE * sampleBytes;
            byte[] audioBytes = new byte[maxBuffer];

            // Equal toggles mean nothing new has been captured since the last read, so no spectrum
            // is produced for this tick.
            if (outToggle == inToggle)
                return null;

            bwp[outToggle].Read(audioBytes, 0, maxBuffer);
            // Setting outToggle equal to inToggle lets wi_DataAvailable fill the other buffer
            // again.
            outToggle = inToggle;

            if (audioBytes.Length == 0)
                return null;

            // Both paths produce 2048 samples (8192 / 4 or 4096 / 2).
            double[] wav = new double[audioBytes.Length / sampleBytes];
            double[] fft = new double[audioBytes.Length / sampleBytes];
            int[] data;
            int i, tmp;

            // Convert bytes to audio samples
            /* 32bit - Speaker loopback */
            if (sampleBytes == 4)
            {
                // Assembles each group of little-endian bytes into one integer value, with the
                // lowest address holding the least significant byte.
                for (i = 0; i < wav.Length; i++)
                    wav[i] = audioBytes[i * 4 + 3] << 24 | audioBytes[i * 4 + 2] << 16 | audioBytes[i * 4 + 1] << 8 | audioBytes[i * 4];
            }
            /* 16bit - Microphone */
            else
            {
                for (i = 0; i < wav.Length; i++)
                    wav[i] = audioBytes[i * 2 + 1] << 8 | audioBytes[i * 2];
            }

            fft = FFT(wav);
            data = new int[8];
            
            for (int j = 0; j < 8; j++)
            {
                // Store queue
                queue[j, qIndex] = (int)fft[band[j]];

                // sum queue array
                tmp = 0;
                for (i = 0; i < 4; i++)
                {
                    tmp += queue[j, i];
                }

                // average out subtract by ave constant 
                tmp /= 4;
                // The four-tick average minus an offset (300 for loopback, 100 for mic), divided
                // by 16, gives the level. For example, four loopback readings of 400 give (400 -
                // 300) / 16 = 6.
                if (sampleBytes == 4)
                    tmp -= 300;
                else
                    tmp -= 100;
                            
                // Values below the offset are clamped to 0.
                if (tmp < 0)
                    data[j] = 0;
                else
                    data[j] = tmp / 16;
            }

            // Rotate queue index through 0 to 3
            qIndex++;
            // Masking with 3 wraps qIndex after 3 back to 0.
            qIndex &= 3;
            return data;
        }

        double[] FFT(double[] data)
        {
            // Only the eight bins named in band are filled, and every other entry stays 0.
            double[] result = new double[data.Length];
            Complex[] fft = new Complex[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                fft[i] = new Complex(data[i], 0.0);
            }
            Accord.Math.FourierTransform.FFT(fft, Accord.Math.FourierTransform.Direction.Forward);
            for (int i = 0; i < 8; i++)
            {
                int fftBand = band[i];
                result[fftBand] = fft[fftBand].Magnitude;
                // Adding 10 before Log10 keeps the result at least 50, even for a zero magnitude.
                // A magnitude of 990 gives log10(1000) * 50 = 150.
                result[fftBand] += 10;
                result[fftBand] = Math.Log10(result[fftBand]) * 50;
            }
            return result;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            spectrum = UpdateSpectrum();

            if (spectrum != null)
            {
                // Levels are sent only while the device reports mode 3. In any other mode the
                // first spectrum produced stops capture.
                if (device.GetMode() == 3)
                {
                    InitDeviceList();
                    byte[] data = new byte[8];

                    for (int j = 0; j < 8; j++)
                        data[j] = (byte)spectrum[j];

                    device.WriteSpectrum(data);
                }
                else
                    Stop();
            }
        }

        public void Start()
        {
            // With no devices, Start only re-enumerates and returns, so a later Start is needed to
            // begin capture.
            if (devices.Count == 0)
            {
                InitDeviceList();
                return;
            }

            if (!timer.Enabled)
            {
                // Only one capture is active: the other reference is cleared before the chosen one
                // is set up and started. The microphone path always uses WaveIn device 0.
                if (sampleBytes == 4)
                {
                    micWi = null;
                    InitWasapiLoopback(speakerIndex);
                    wi.StartRecording();
                }
                else
                {
                    wi = null;
                    InitMicDevice(0);
                    micWi.StartRecording();
                }

                timer.Start();
            }
        }

        public void Stop()
        {
            if (devices.Count == 0)
                return;

            if (timer.Enabled)
            {
                timer.Stop();

                if (sampleBytes == 4)
                    wi.StopRecording();
                else
                    micWi.StopRecording();

                // Resetting both toggles and the queue makes the next Start average from zero
                // instead of from stale readings.
                inToggle = outToggle = 0;

                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 4; j++)
                        queue[i, j] = 0;
                }
            }
        }

        public void ChangeSpeakerLoopback(int id)
        {
            if (devices.Count == 0)
                return;

            // The running state is saved before Stop so capture resumes on the new speaker only if
            // it was already running.
            bool run = timer.Enabled;

            Stop();

            speakerIndex = id;

            InitWasapiLoopback(speakerIndex);

            if (run)
                Start();
        }

        public int DeviceCount()
        {
            return devices.Count;
        }

        int sampleBytes = 4;   // 4 = speaker loopback, otherwise microphone
        const Int32 SAMPLE_SIZE = 2048;
        public Collection<MMDevice> devices;
        public Collection<WaveInCapabilities> micDevices;
        public int[] spectrum;
        int speakerIndex;               // refers to audio device index
        IWaveIn wi;
        WaveIn micWi;
        BufferedWaveProvider[] bwp;
        /// <summary>
        /// RecalculateBandIndex treats these as frequencies in Hz and turns them into FFT bin
        /// indices.
        /// </summary>
        public static int[] defaultBand = { 63, 128, 260, 600, 1100, 2100, 4000, 8000 };
        MMDeviceCollection deviceCol;
        Timer timer;
        /// <summary>
        /// These form a two-buffer handshake: inToggle is the buffer the capture fills next, and
        /// outToggle is the buffer the timer reads next.
        /// </summary>
        int outToggle, inToggle;
        int[] band;
        int[,] queue;
        int qIndex;
        int lastDeviceSelect;           // used for comparison when changing audio device
        int lastMicSelect;
    }
}
