// Stand-in for the missing Kick_Events backend API: runs an Admin's SQL on the stand-in's own SQLite database.
using System.Data.Common;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Authorize(Roles = "Admin")]
[Route("utilities")]
public class UtilitiesController : ApiControllerBase
{
    /// <summary>
    /// Answers with HTML the page shows as it is: a table of the rows, or the number of rows a
    /// statement changed; a failing statement answers 400 with the database's message.
    /// </summary>
    [HttpPost("runsql")]
    public async Task<IActionResult> RunSql([FromBody] string sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
            return BadRequest("No SQL was sent.");
        var connection = Db.Database.GetDbConnection();
        await connection.OpenAsync();
        try
        {
            await using var command = connection.CreateCommand();
            command.CommandText = sql;
            await using var reader = await command.ExecuteReaderAsync();
            return Content(await ToHtmlAsync(reader), "text/html");
        }
        catch (DbException ex)
        {
            return BadRequest(ex.Message);
        }
        finally
        {
            await connection.CloseAsync();
        }
    }

    private static async Task<string> ToHtmlAsync(DbDataReader reader)
    {
        if (reader.FieldCount == 0)
            return $"{reader.RecordsAffected} row(s) affected.";
        var html = new StringBuilder("<table><thead><tr>");
        for (var i = 0; i < reader.FieldCount; i++)
            html.Append("<th>").Append(WebUtility.HtmlEncode(reader.GetName(i))).Append("</th>");
        html.Append("</tr></thead><tbody>");
        var rows = 0;
        while (await reader.ReadAsync())
        {
            rows++;
            html.Append("<tr>");
            for (var i = 0; i < reader.FieldCount; i++)
                html.Append("<td>").Append(WebUtility.HtmlEncode(reader.IsDBNull(i) ? "NULL" : Convert.ToString(reader.GetValue(i)))).Append("</td>");
            html.Append("</tr>");
        }
        return html.Append("</tbody></table>").Append($"{rows} row(s).").ToString();
    }
}
