using GARSALIA.Core;
using System;
using System.Drawing;

namespace GARSALIA.Enterprise.Models
{
    /// <summary>
    /// Represents a feature data object that is intended to be used with the Robotic Automation module.
    /// Extended by <see cref="RoboticAutomationEnterpriseCADFeature"/>.
    /// </summary>
    public class RoboticAutomationEnterpriseFeature : EnterpriseFeature
    {
        /// <summary>
        /// The nominal serial number of the digital representation of a mask.
        /// <para>Used to tie this mask to the global project definition (<see cref="EnterpriseProject.AllFeatures"/>).</para>
        /// </summary>
        public Guid NominalSerialNumber { get; set; }

        /// <summary>
        /// The display color of this feature.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// The renderable 3D mesh graphic of this feature.
        /// </summary>
        public NMesh GraphicalMesh { get; set; }
    }

    /// <summary>
    /// Represents a <see cref="RoboticAutomationEnterpriseFeature"/> derived from CAD drawings.
    /// </summary>
    public class RoboticAutomationEnterpriseCADFeature : RoboticAutomationEnterpriseFeature
    {
        /// <summary>
        /// The nominal physical transform of the mask.
        /// <para>Expressed in project coordinates.</para>
        /// </summary>
        public NTransform Transform { get; set; }
    }
}
