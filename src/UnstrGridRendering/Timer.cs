/*
 * Turns elapsed wall-clock time into a frame index for animation playback and sends it on the
 * frameNumber port. Execute keeps a fractional frame counter: the first call outputs the starting
 * frame and starts the clock, and each later call adds the elapsed milliseconds divided by the
 * frame duration at the set FPS. With Repeat the counter wraps modulo NumberOfFrames; otherwise it
 * stops at the last frame. The output is the counter truncated to an integer, and WriteConfig and
 * ReadConfig save and restore the three settings as XML.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    [PortInfo("frameNumber", "Camera settings.")]
    [ModuleInfo("Chris Morgan", "Module sends number of frame to play according to given FPS")]
    class Timer : Module
    {
        private int fps;
        private int numberOfFrames;
        private bool repeat;
        /// <summary>
        /// Fractional frame position, so time between calls that is shorter than one frame is kept
        /// rather than lost; starts at 1.
        /// </summary>
        private float frame;
        /// <summary>
        /// Tick count in milliseconds at the previous Execute, or -1 before the first call.
        /// </summary>
        private long lasttime;

        [DefaultValue(30)]
        public int FPS
        {
            get { return fps; }
            set { fps = value; }
        }

        [DefaultValue(1)]
        public int NumberOfFrames
        {
            get { return numberOfFrames; }
            set { numberOfFrames = value; }
        }

        [DefaultValue(true)]
        public bool Repeat
        {
            get { return repeat; }
            set { repeat = value; }
        }

        public Timer()
            : base()
        {
            lasttime = -1;
            frame = 1;

            repeat = true;
            numberOfFrames = 1;
            fps = 30;

            AddOutPort("frameNumber", typeof(Integer), true);
        }

        /// <summary>
        /// Executes the module.
        /// </summary>
        public override void Execute()
        {
            if (lasttime == -1)
            {
                SetOutput("frameNumber", (Integer)((int)frame));
                lasttime = Environment.TickCount;
            }
            else
            {
                long currentTime = Environment.TickCount;
                float difference = currentTime - lasttime;
                // Frame duration is 1000 / fps ms; at 30 FPS that is 33.3 ms, so 50 ms since the
                // last call advances the counter by 1.5 frames.
                frame += (difference / (1000.0f / fps));
                lasttime = Environment.TickCount; 
            }
            
            if(repeat)
            {
                // Float modulo keeps the fraction: with 10 frames, a counter of 10.5 wraps to 0.5
                // and outputs frame 0.
                frame %= NumberOfFrames;
            }
            else if (frame > NumberOfFrames - 1)
            {
                // Without repeat the counter is clamped; for example 12.3 with 10 frames becomes
                // 9, the last index.
                frame = NumberOfFrames - 1;
            }
            // The cast truncates toward zero, so 2.9 is sent as frame 2.
            SetOutput("frameNumber", (Integer)((int)frame));

        }

        /// <summary>
        /// Saves module configuration to XmlElement.
        /// </summary>
        /// <param name="config">Config element.</param>
        public override void WriteConfig(XmlElement config)
        {
            //Properties node
            XmlElement properties = config.OwnerDocument.CreateElement("Properties");

            //fps
            XmlElement framesPerSecond = config.OwnerDocument.CreateElement("fps");
            // The integers and the bool are written with plain ToString, so repeat appears as True
            // or False.
            framesPerSecond.SetAttribute("type", fps.GetType().FullName);
            framesPerSecond.InnerText = fps.ToString();
            properties.AppendChild(framesPerSecond);

            XmlElement numOfFrames = config.OwnerDocument.CreateElement("numberOfFrames");
            numOfFrames.SetAttribute("type", numberOfFrames.GetType().FullName);
            numOfFrames.InnerText = numberOfFrames.ToString();
            properties.AppendChild(numOfFrames);

            XmlElement rep = config.OwnerDocument.CreateElement("repeat");
            rep.SetAttribute("type", repeat.GetType().FullName);
            rep.InnerText = repeat.ToString();
            properties.AppendChild(rep);
            
            config.AppendChild(properties);
        }

        /// <summary>
        /// Reads module configuration from XmlElement.
        /// </summary>
        /// <param name="config">Config element.</param>
        public override void ReadConfig(XmlElement config)
        {
            foreach (XmlElement node in config.ChildNodes)
            {
                if (node.Name == "Properties") //Read module's properties from the node.
                {
                    foreach (XmlElement property in node.ChildNodes)
                    {
                        switch (property.Name)
                        {
                            case "fps":
                                // Values go straight into the fields; fps and numberOfFrames are
                                // read with -1 as the second argument and repeat with true.
                                fps = FromString.GetInt(property.InnerText, -1);
                                break;

                            case "numberOfFrames":
                                numberOfFrames = FromString.GetInt(property.InnerText, -1);
                                break;

                            case "repeat":
                                repeat = FromString.GetBool(property.InnerText, true);
                                break;
                        }
                    }
                }
            }
        }
    }
}
