using System;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Distance;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Distance {
    ///<summary>
    ///Implementation of the Manhattan distance
    ///</summary>
    public class ManhattanDistance : DistanceBase {
        private static readonly string ID = "9c5c8e4a-c424-41d8-b5d7-5405989bc514";
        private static readonly string NAME = "Manhattan-Distanz";

        ///<summary>
        ///The constructor
        ///</summary>
        public ManhattanDistance(IApplicationContext context) : base(context) {}

        ///<summary>
        ///The algorithm for computing the distance between two input vectors
        ///</summary>
        ///<param name="a">The input vector a</param>
        ///<param name="b">The input vector b</param>
        ///<returns>The distance between the two vectors a and b</returns>
        public override double GetDistance(double[] a, double[] b) {
            // Only a's length bounds the loop, so b must be at least as long as a; extra elements
            // of b are ignored.
            double result = 0;
            
            // Empty vectors give 0. Example: a = {0, 0}, b = {3, -4} gives 3 + 4 = 7.
            for(int i = 0; i < a.Length; i++) {
                result += Math.Abs(b[i] - a[i]);
            }

            return result;
        }

        ///<summary>
        ///The unique id of this distance plug-in
        ///</summary>
        public override string Id {
            get { return ID; }
        }

        ///<summary>
        ///The name of this distance plug-in
        ///</summary>
        public override string Name {
            get { return NAME; }
        }
    }
}
