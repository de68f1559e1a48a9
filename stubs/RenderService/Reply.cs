// Reply shape of the stand-in service (see Program.cs).
namespace RenderService
{
    public static class Reply
    {
        public static IResult Ok(object data) => Results.Json(new Dictionary<string, object> { ["error"] = 0, ["errormsg"] = "", ["data"] = data });

        public static IResult Error(int code, string msg) => Results.Json(new Dictionary<string, object> { ["error"] = code, ["errormsg"] = msg, ["data"] = null });
    }
}
