/*
 * Plain holder of one channel's digital output and input delays, line selections and
 * master-trigger byte.
 */
namespace OBRAZO.DataModels
{
    public class DigitalData
    {
        public int channel { get; set; }
        public int outputDelay { get; set; }
        public byte outputSelect { get; set; }
        public int inputDelay { get; set; }
        public byte inputSelect { get; set; }
        public byte masterTrigger { get; set; }
    }
}
