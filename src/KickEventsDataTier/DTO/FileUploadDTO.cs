namespace KickEventsDataTier.DTO;

/// <summary>
/// A file (image) uploaded to the API.
/// </summary>
public class FileUploadDTO
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; }
    public byte[] FileData { get; set; }
}
