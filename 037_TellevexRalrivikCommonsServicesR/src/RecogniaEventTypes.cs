/*
 * The event_types XML root as a list of event types, exported through MEF under its own type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    [XmlType("event_types")]
    [Export(typeof(RecogniaEventTypes))]
    public class RecogniaEventTypes : List<RecogniaEventType>
    {
    }
}
