using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 选择与转换工具: the helpers of BELLEROUtil, plus the break chains of an alignment.
    /// </summary>
    public class SelectUtil : BELLEROUtil
    {
        /// <summary>
        /// 断链表: one row per station equation, in order along the alignment. A row's ahead
        /// prefix and station (Ylcgh, Dhylc) come from the equation's name ("DK12+345.6"); its
        /// back prefix and station (Zlcgh, Dhzlc) are where the stretch before it has got to at
        /// the equation; NextDldZlc is the next row's back station, the row's own ahead station
        /// on the last row. The first row has no stretch before it, so it starts there (back =
        /// ahead), as AlignmentTool.CreateAlignment writes the start of an alignment.
        /// </summary>
        public static List<BreakChain> CreateBreakChains(List<StationEquation> equations)
        {
            List<BreakChain> breakChains = new List<BreakChain>();
            if (equations == null)
            {
                return breakChains;
            }

            List<StationEquation> ordered = equations.Where(e => e != null).OrderBy(e => e.DistanceAlong).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                BreakChain chain = new BreakChain();
                chain.Ylcgh = GeometryHelper.GetPrefix(ordered[i].Name);
                if (i == 0)
                {
                    chain.Zlcgh = chain.Ylcgh;
                    chain.Dhylc = AheadStation(ordered[i], 0);
                    chain.Dhzlc = chain.Dhylc;
                }
                else
                {
                    BreakChain previous = breakChains[i - 1];
                    chain.Zlcgh = previous.Ylcgh;
                    // Rounded to kill the float noise of the sum; stations keep three decimals.
                    chain.Dhzlc = Math.Round(previous.Dhylc + (ordered[i].DistanceAlong - ordered[i - 1].DistanceAlong), 6);
                    chain.Dhylc = AheadStation(ordered[i], chain.Dhzlc);
                    previous.NextDldZlc = chain.Dhzlc;
                }

                chain.NextDldZlc = chain.Dhylc;
                breakChains.Add(chain);
            }

            return breakChains;
        }

        /// <summary>
        /// The station ahead that an equation's name gives; noBreak when the name holds none.
        /// </summary>
        private static double AheadStation(StationEquation equation, double noBreak)
        {
            string prefix;
            double station;
            string name = equation.Name ?? string.Empty;
            if (name.Contains("+") && GeometryHelper.TryParseStation(name, out prefix, out station))
            {
                return station;
            }

            return noBreak;
        }
    }
}
