using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Schnittstelle für manuelle Anwendereingabe Kommandos.
    /// </summary>
    public interface IManualCommand
    {
        /// <summary>
        /// ObjectID has only a getter, unlike the other members, which come as settable _prop_ and
        /// value pairs.
        /// </summary>
        ObjectID ObjectID { get; }
        IValueProperty<String> _prop_Name { get; set; }
        String Name { get; set; }
        IValueProperty<ObjectID> _prop_ACL { get; set; }
        ObjectID ACL { get; set; }
        IValueProperty<bool> _prop_ReadCurrentPosition { get; set; }
        bool ReadCurrentPosition { get; set; }
    }
}
