/*
 * Pairs a trace field's type with its value, both set through the constructor.
 */
using System;

namespace GARSALIA.Enterprise.Models
{
    public class TraceField
    {
        public TraceField(string type, string value)
        {
            Type = type;
            Value = value;
        }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
