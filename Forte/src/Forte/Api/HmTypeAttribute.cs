/*
 * Carries the host type name and base id that Create and CHmObject read from a class; the base id
 * defaults to None.
 */
using System;
using Worm;

namespace Forte.Api
{
    public class HmTypeAttribute: Attribute
    {
        public HmTypeAttribute(string name, HmBase baseId = HmBase.None)
        {
            Name = name;
            BaseId = baseId;
        }
        
        public string Name { get; set; }
        public HmBase BaseId { get; }
    }
}
