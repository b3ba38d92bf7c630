/*
 * Holds one channel's pulse-train settings. CompleteProtocol.Clone copies these six values one by
 * one, so any new property must also be added there.
 */
using System;

namespace OBRAZO.DataModels
{
    public class PulseTrain
    {
        public int PulseTrainPause { get; set; }
        public int IncrementDecrementPauseBetweenTrains { get; set; }
        public byte IncrementDecrementBetweenTrainOrGroup { get; set; }
        public Int16 NumberOfPulsesInTrain { get; set; }
        public Int16 IncrementDecrementNumberOfPulsesInTrain { get; set; }
        public byte PulsesIncrementDecrementTrainOrGroup { get; set; }
    }
}
