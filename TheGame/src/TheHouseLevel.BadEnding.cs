/*
 * Hides the two cemetery bench placements and, if Mom is found, cuts her fade value to 0, then
 * ends without yielding any value.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {

        public static IEnumerable<int> BadEndingScript()
        {
            Map.SetPlacementVisible(null, "cemeteryBench2Model", false);
            Map.SetPlacementVisible(null, "cemeteryBenchHugModel", false);

            Dude mom = AI.Get("Mom");
            if (mom != null)
                mom.CutToFadeValue(0);

            yield break;
        }

    }
}
