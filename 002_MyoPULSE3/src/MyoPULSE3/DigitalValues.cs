/*
 * Carries a success flag together with an optional list of digital data readings.
 */
using OBRAZO.DataModels;
using System.Collections.Generic;

namespace MyoPULSE3
{

    public class DigitalValues
    {
        public bool Ok { get; set; }
        public List<DigitalData>? DigitalData { get; set; }
    }
}
