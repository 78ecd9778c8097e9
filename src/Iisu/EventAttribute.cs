/*
 * Attribute that attaches an event name, set by the constructor and changeable through Name, to a
 * code element.
 */
using System;

namespace Iisu
{
    public class EventAttribute : Attribute
    {
        #region [Construction/Destruction]

        public EventAttribute(string name)
        {
            Name = name;
        }

        #endregion

        #region [Accessor]

        public string Name { get; set; }

        #endregion

    }
}
