/*
 * Carries a success flag together with an optional list of digital data readings, or of whether
 * each digital input is enabled.
 */
using OBRAZO.DataModels;
using System.Collections.Generic;

namespace MyoPULSE3
{

    public class DigitalValues
    {
        public bool Ok { get; set; }
        public List<DigitalData>? DigitalData { get; set; }
        public List<bool>? Enabled { get; set; }
    }
}
