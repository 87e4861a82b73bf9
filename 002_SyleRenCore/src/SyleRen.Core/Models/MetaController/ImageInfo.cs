/*
 * Models for images taken from documents and the procedure steps and sections that hold them. An
 * image records its file, source page and size, plus placement values X, Y, BoundsWidth,
 * BoundsHeight and RotationDegrees. It links to a step by AssociatedStepId or AssociatedStepText.
 */
namespace SyleRen.Core.Models.MetaController;

public class ImageInfo
{
    public string ImageId { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string? SourcePdf { get; set; }
    public int PageNumber { get; set; }
    public string? Caption { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    
    public string? AssociatedStepId { get; set; }
    
    /// <summary>
    /// Still settable, but each use outside this class triggers an Obsolete warning pointing to
    /// AssociatedStepId.
    /// </summary>
    [Obsolete("Use AssociatedStepId instead for section-aware step tracking")]
    public int? AssociatedStepNumber { get; set; }
    
    /// <summary>
    /// The actual text content of the step this image is associated with.
    /// This enables matching images semantically instead of by step number.
    /// </summary>
    public string? AssociatedStepText { get; set; }

    public double X { get; set; }
    public double Y { get; set; }
    public double BoundsWidth { get; set; }
    public double BoundsHeight { get; set; }
    public int RotationDegrees { get; set; }
}

public class ProcedureStep
{
    public int StepNumber { get; set; }
    
    public string? DisplayLabel { get; set; }
    
    public string? Subheading { get; set; }
    
    public string? StepText { get; set; }
    
    public List<string>? TextSegments { get; set; }
    
    /// <summary>
    /// Nullable here, whereas DocumentSection.Images always starts as an empty list.
    /// </summary>
    public List<ImageInfo>? Images { get; set; }
}

public class DocumentSection
{
    public string SectionName { get; set; } = "";
    public int? PageNumber { get; set; }
    public int? StepNumber { get; set; }
    public string Text { get; set; } = "";
    public List<ImageInfo> Images { get; set; } = new();
}
