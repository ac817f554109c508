/*
 * Rewired controller template that exposes flight pedals as three axes: left pedal, right pedal
 * and slide.
 */
using UnityEngine;

namespace Rewired {
    public interface IFlightPedalsTemplate : IControllerTemplate {

        IControllerTemplateAxis leftPedal { get; }

        IControllerTemplateAxis rightPedal { get; }

        IControllerTemplateAxis slide { get; }
    }
}
