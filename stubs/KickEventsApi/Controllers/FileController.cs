// Stand-in for the missing Kick_Events backend API: uploaded images, served back from uploads/images/{Id}{ext}.
using KickEventsDataTier.DTO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace KickEventsApi.Controllers;

[Route("File")]
[Authorize(Roles = "Admin,Caster,Gamemaster")]
public class FileController : ApiControllerBase
{
    private static readonly string[] ImageTypes = { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".svg", ".bmp", ".ico" };

    private string Folder => Path.Combine(HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>().WebRootPath, "uploads", "images");

    /// <summary>
    /// Saves the image under its upload Id, which the record's logo URL already names; a file saved
    /// before under the same Id is replaced.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Upload([FromBody] FileUploadDTO file)
    {
        var extension = Path.GetExtension(file?.Name ?? string.Empty).ToLowerInvariant();
        if (file == null || file.Id == Guid.Empty || file.FileData == null || file.FileData.Length == 0)
            return BadRequest("The file, its name and its id are needed.");
        if (!ImageTypes.Contains(extension))
            return BadRequest("Only image files can be uploaded.");
        Directory.CreateDirectory(Folder);
        foreach (var old in Directory.GetFiles(Folder, $"{file.Id}.*"))
            System.IO.File.Delete(old);
        await System.IO.File.WriteAllBytesAsync(Path.Combine(Folder, $"{file.Id}{extension}"), file.FileData);
        return Ok();
    }

    [HttpDelete("{fileId:guid}")]
    public IActionResult Delete(Guid fileId)
    {
        var files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, $"{fileId}.*") : Array.Empty<string>();
        if (files.Length == 0)
            return NotFound("File not found.");
        foreach (var path in files)
            System.IO.File.Delete(path);
        return Ok();
    }
}
