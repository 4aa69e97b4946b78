/*
 * Computes an equal and opposite pull between two weighted points in the plane and outputs an
 * acceleration vector for each point, scaled by the oveckin factor.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing {
    // BEGIN MODULE
    public class GravityAcceleration : Module {
        private Vector2D acceleration1 = new Vector2D();
        private Vector2D acceleration2 = new Vector2D();
        /// <summary>
        /// This scale factor persists between calls. It stays at 0.0001, or at the last linked
        /// value, whenever the oveckin port has no link.
        /// </summary>
        private double oveckin = 0.0001;

        public GravityAcceleration() {
            AddInPort("oveckin", typeof(Scalar), false);
            AddInPort("pos1", typeof(Vector2D));
            AddInPort("pos2", typeof(Vector2D));
            AddInPort("weight1", typeof(Scalar));
            AddInPort("weight2", typeof(Scalar));
            AddOutPort("acceleration1", typeof(Vector2D));
            AddOutPort("acceleration2", typeof(Vector2D));
        }

        public override void Execute() {
            double weight1 = ((Scalar)GetInput("weight1")).Value;
            double weight2 = ((Scalar)GetInput("weight2")).Value;
            Vector2D position1 = (Vector2D)GetInput("pos1");
            Vector2D position2 = (Vector2D)GetInput("pos2");
            if (GetInPort("oveckin").Link != null)
                oveckin = ((Scalar)GetInput("oveckin")).Value;

            double deltaX = position1.X - position2.X;
            double deltaY = position1.Y - position2.Y;

            double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            double A;

            // Coincident points get zero force. Distance is set to 1 only so that the divisions
            // below never divide by zero.
            if (distance == 0) {
                A = 0;
                distance = 1;
            }
            else A = (weight1 * weight2) / distance;

            // Because deltaX is p1 minus p2, the minus sign points body 1 toward body 2. Example:
            // p1=(1,0), p2=(0,0), weights 2 and 3 give A=6, acceleration1.X = -6/2*0.0001 =
            // -0.0003 and acceleration2.X = 6/3*0.0001 = 0.0002.
            acceleration1.X = -((deltaX / distance) * A) / weight1 * oveckin;
            acceleration1.Y = -((deltaY / distance) * A) / weight1 * oveckin;

            acceleration2.X = ((deltaX / distance) * A) / weight2 * oveckin;
            acceleration2.Y = ((deltaY / distance) * A) / weight2 * oveckin;

            SetOutput("acceleration1", acceleration1);
            SetOutput("acceleration2", acceleration2);
        }
    }
}
