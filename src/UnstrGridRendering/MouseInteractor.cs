/*
 * Reads the system mouse through DirectInput while a simulation runs and publishes, on each
 * Execute, the pointer movement since the previous run and a bit mask of pressed buttons. The
 * device is created and acquired in the SimulationStarted handler and released in the
 * SimulationEnding handler, so Execute relies on the start handler having run first. Up to four
 * output ports can be switched on, each carrying the horizontal delta, the vertical delta, the
 * button mask, or all three packed into one vector. Each output is marked as unchanged when its
 * value has not changed since the last run.
 */
using System.ComponentModel;
using Microsoft.DirectX.DirectInput;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /*! Mouse interactor captures mouse device and provides information about x, y position change and pressed mouse buttons.*/
    [ModuleInfo("Pat Example", "Mouse interactor captures mouse device and provides information about x, y position change and pressed mouse buttons.", IconName="MouseInteractor.ico")]
    //Description of ports
    [PortInfo("outX", "Change of position in horizontal direction.")]
    [PortInfo("outY", "Change of position in vertical direction.")]
    [PortInfo("outButtons", "Pressed buttons. Value is coded binary (left button = 1, right button = 2, left+right button = 3, etc.).")]
    [PortInfo("outVector", "Vector of mouse position change and pressed buttons. [OutX, OutY, OutButtons] is the format of outVector.")]
    public class MouseInteractor : Module
    {
        private Device mouseDevice;

        /// <summary>
        /// Last mouse position read from the device; Execute subtracts it from the current reading
        /// and then overwrites it.
        /// </summary>
        private Vector2D initialXY;

        /// <summary>
        /// Movement deltas are divided by this before output, so a larger value lowers sensitivity.
        /// </summary>
        private float divisor;

        private bool showOutX, showOutY, showOutButtons, showOutVector;

        [Category("Show output port"), Description("Show outX port."), DefaultValue(true)]
        public bool outX
        {
            get { return showOutX; }
            set
            {
                // The old flag is checked before it is overwritten, so repeated true or false
                // assignments never add a port twice or remove an absent one.
                if (value)
                {
                    if (!showOutX)
                        AddOutPort("outX", typeof(Scalar));
                }
                else
                {
                    if(showOutX)
                        RemoveOutPort("outX");
                }
                showOutX = value;
            }
        }
        [Category("Show output port"), Description("Show outY port."), DefaultValue(true)]
        public bool outY
        {
            get { return showOutY; }
            set
            {
                if (value)
                {
                    if (!showOutY)
                        AddOutPort("outY", typeof(Scalar));
                }
                else
                {
                    if(showOutY)
                        RemoveOutPort("outY");
                }
                showOutY = value;
            }
        }
        [Category("Show output port"), Description("Show outButtons port."), DefaultValue(true)]
        public bool outButtons
        {
            get { return showOutButtons; }
            set
            {
                if (value)
                {
                    if (!showOutButtons)
                        AddOutPort("outButtons", typeof(FennoniaInt));
                }
                else
                {
                    if (showOutButtons)
                        RemoveOutPort("outButtons");
                }
                showOutButtons = value;
            }
        }
        [Category("Show output port"), Description("Show outVector port. [OutX, OutY, OutButtons] is the format of outVector."), DefaultValue(true)]
        public bool outVector
        {
            get { return showOutVector; }
            set
            {
                if (value)
                {
                    if (!showOutVector)
                        AddOutPort("outVector", typeof(Vector3D));
                }
                else
                {
                    if (showOutVector)
                        RemoveOutPort("outVector");
                }
                showOutVector = value;
            }
        }

        [Description("Divide output value by this value. It allows to control sensitivity."), DefaultValue(100)]
        public float divideOutputBy
        {
            get { return divisor; }
            set
            {
                divisor = value;
            }
        }

        private Scalar x = new Scalar(0.0), y = new Scalar(0.0);
        private FennoniaInt buttons = new FennoniaInt(0);
        private Vector3D vector = new Vector3D();

        //Constructor
        public MouseInteractor()
        {
            // The flags already start false, so these calls add no ports; all four outputs begin
            // hidden until switched on.
            outX = false;
            outY = false;
            outButtons = false;
            outVector = false;

            x = new Scalar(0.0);
            y = new Scalar(0.0);
            divideOutputBy = 100.0f;
            buttons = new FennoniaInt(0);

            SimulationEnding += new SimulationEndingEventHandler(MouseInteractor_SimulationEnding);
            SimulationStarted += new SimulationStartedEventHandler(MouseInteractor_SimulationStarted);
        }

        //Called when simulation has begun
        private void MouseInteractor_SimulationStarted(object source)
        {
            mouseDevice = new Device(SystemGuid.Mouse);
            // With absolute axis mode the state reports positions rather than per-read motion,
            // which is why Execute takes its own differences against initialXY.
            mouseDevice.Properties.AxisModeAbsolute = true;
            // A new Form supplies the window DirectInput requires; NonExclusive with Background
            // lets the mouse be read while other windows have focus and without blocking their use
            // of it.
            mouseDevice.SetCooperativeLevel(new Form(), CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Background);
            mouseDevice.Acquire();

            // Seeding with the current position makes the first Execute report only movement made
            // after the simulation started.
            initialXY.X = mouseDevice.CurrentMouseState.X;
            initialXY.Y = mouseDevice.CurrentMouseState.Y;
        }

        //Called when simulation is ending
        private void MouseInteractor_SimulationEnding(object source)
        {
            mouseDevice.Unacquire();
            mouseDevice.Dispose();
        }

        //Execute function
        public override void Execute()
        {
            MouseState state = mouseDevice.CurrentMouseState;
            int mouseButtons = 0;
            // Button i sets bit i of the mask; with the left (0) and right (1) buttons down the
            // mask is 1 + 2 = 3. Eight button slots are checked.
            for (int i = 0; i < 8; i++)
            {
                if (state.GetMouseButtons()[i] != 0)
                    mouseButtons = mouseButtons + (1 << i);
            }

            // Example: a previous X of 150, a current X of 350 and a divisor of 100 give x = 2.0;
            // storing 350 afterwards makes the next delta start from there.
            x = (Scalar)((state.X - initialXY.X) / divideOutputBy);
            y = (Scalar)((state.Y - initialXY.Y) / divideOutputBy);
            initialXY.X = state.X;
            initialXY.Y = state.Y;

            if (showOutX)
            {
                // A zero delta means no movement in that axis, so the output is flagged unchanged.
                if (x == 0.0f)
                    SetOutput("outX", x, true);
                else
                    SetOutput("outX", x, false);
            }
            if (showOutY)
            {
                if (y == 0.0f)
                    SetOutput("outY", y, true);
                else
                    SetOutput("outY", y, false);
            }
            if (showOutButtons)
            {
                // Buttons are compared with the last published mask, and the stored mask is
                // updated only when it differs.
                if ((FennoniaInt)mouseButtons == buttons)
                    SetOutput("outButtons", buttons, true);
                else
                {
                    buttons = (FennoniaInt)mouseButtons;
                    SetOutput("outButtons", buttons, false);
                }
            }
            if (showOutVector)
            {
                // The vector packs the two scaled deltas and the raw button mask, and is compared
                // with the last published vector to choose the unchanged flag.
                Vector3D temp = new Vector3D(x, y, mouseButtons);
                if (temp == vector)
                    SetOutput("outVector", vector, true);
                else
                {
                    vector = temp;
                    SetOutput("outVector", vector, false);
                }
            }
        }

        public override Module DeepCopy()
        {
            MouseInteractor module = (MouseInteractor)base.DeepCopy();
            // The divisor is assigned explicitly onto the copy.
            module.divideOutputBy = this.divideOutputBy;
            return module;
        }
    }
}
