/*
 * Holds the fixed list of common serial speeds, 1200 through 115200 bits per second, returned as
 * the same mutable list each time.
 */
using System.Collections.Generic;

namespace DradaRel
{
    public class CBaudRates
    {
		private List<int> baudRates = new List<int>();

		public CBaudRates()
		{
			baudRates.Add(1200);
			baudRates.Add(2400);
			baudRates.Add(4800);
			baudRates.Add(9600);
			baudRates.Add(14400);
			baudRates.Add(19200);
			baudRates.Add(38400);
			baudRates.Add(57600);
			baudRates.Add(115200);
		}

		public List<int> BaudRates
		{
			get { return baudRates; }
		}
    }
}
