using System;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Distance;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Distance {
    ///<summary>
    ///Implementation of the Euclidean distance
    ///</summary>
    public class EuclideanDistance : DistanceBase {
        private static readonly string ID = "5DEA9E36-20F6-4df4-8CC5-D5E022618A53";
        private static readonly string NAME = "Euklidische Distanz";

        ///<summary>
        ///The constructor
        ///</summary>
        public EuclideanDistance(IApplicationContext context) : base(context) {}

        ///<summary>
        ///The algorithm for computing the distance between two input vectors
        ///</summary>
        ///<param name="a">The input vector a</param>
        ///<param name="b">The input vector b</param>
        ///<returns>The distance between the two vectors a and b</returns>
        public override double GetDistance(double[] a, double[] b) {
            // Only a's length bounds the loop, so b must be at least as long as a; extra elements
            // of b are ignored and a shorter b throws IndexOutOfRangeException.
            double result = 0;
            double difference = 0;
            
            // Empty vectors give 0. Example: a = {0, 0}, b = {3, 4} gives sqrt(9 + 16) = 5.
            for(int i = 0; i < a.Length; i++) {
                difference = b[i] - a[i];
                result += difference*difference;
            }

            // The square root is taken once, after summing all squared differences.
            return Math.Sqrt(result);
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
