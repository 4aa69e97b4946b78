/*
 * Gives the module one output port whose type follows whatever is connected to its input. The
 * constructor hooks OnConnect and OnDisconnect to the port-connection events. On connect, a Scalar
 * or VectorND source replaces any existing "output" port with a new one of that type, and any
 * other source type is refused through the out flag. Every disconnect is allowed and removes the
 * output port if it exists, while Execute only prints a message.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Module ChangablePorts
    [PortInfo("input", "Only ScalarNumber and VectorND can be connected.")]
    [ModuleInfo("Karel Horak", "Sample module. Example of varying ports.", Category = "Example")]
    public class ChangablePorts : Module
    {
        public ChangablePorts()
        {
            // The input accepts the base DataObject type, and OnConnect narrows it to Scalar or
            // VectorND.
            AddInPort("input", typeof(DataObject));
            PortConnecting += new PortConnectingEventHandler(OnConnect);
            PortDisconnecting += new PortDisconnectingEventHandler(OnDisconnect);
        }

        private void OnConnect(object source, OutPort portFrom, InPort portTo,
                               out bool allowed)
        {
            allowed = true;
            // The match is on the source port type's Name, so only these two exact type names are
            // accepted.
            switch (portFrom.PortType.Name)
            {
                case "Scalar":
                    // Removing first means a reconnect with a different source type leaves one
                    // "output" port, of the new type.
                    if (ContainsOutPort("output")) RemoveOutPort("output");
                    AddOutPort("output", typeof(Scalar));
                    break;
                case "VectorND":
                    if (ContainsOutPort("output")) RemoveOutPort("output");
                    AddOutPort("output", typeof(VectorND));
                    break;
                default:
                    allowed = false;
                    break;
            }
            
        }

        private void OnDisconnect(object source, OutPort portFrom, InPort portTo,
                               out bool allowed)
        {
            allowed = true;
            // Disconnecting takes the output port away entirely, and the next connection recreates
            // it.
            if (GetOutPort("output") != null) RemoveOutPort("output");
        }

        // Module execute
        public override void Execute()
        {
            Console.WriteLine("Module " + Name + " do nothing.");
        }
    }
}
