/*
 * Option holders derived from an empty common base. By default, duplication copies measurements
 * and freezes duplicated alignments, but neither locks duplicates nor bakes construction
 * behaviors.
 */
namespace GARSALIA.Core;

public class GarsaliaUserInfoBase {
}

public class GarsaliaDuplicationUserInfo : GarsaliaUserInfoBase {
    public bool DuplicateMeasurements { get; set; } = true;
    public bool LockDuplicates { get; set; } = false;
    public bool FreezeDuplicatedAlignments { get; set; } = true;
    public bool BakeConstructionBehaviors { get; set; } = false;
}

public class GarsaliaLayoutTemplateUserInfo : GarsaliaUserInfoBase {
}
