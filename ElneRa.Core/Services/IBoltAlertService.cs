/*
 * Declares one analysis from force limits, a spring constant and bolts into a tension result.
 */
using System.Collections.Generic;
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface IBoltAlertService
    {
        BoltTensionResult AnalyseBoltTension(float maxPretensionForce, float minPretensionForce, float minCharacteristicPretensionForce, float springConstant, IReadOnlyCollection<Bolt> bolts);
    }
}
