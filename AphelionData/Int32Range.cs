using System;

namespace AphelionData
{
    /// <summary>
    /// A range of whole numbers, both ends included.
    /// </summary>
    public class Int32Range
    {
        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public int GenerateValue(Random random)
        {
            return random.Next(Minimum, Maximum + 1);
        }
    }
}
