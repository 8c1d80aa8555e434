// Part of the web service stand-in: the company's assets, a page at a time, and their photos.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        const int AssetPage = 10;

        static void RegisterAssets()
        {
            methods["GetAsset"] = request =>
            {
                var asset = List("Assets").FirstOrDefault(a => Same(Text(a, "AssetNo"), Text(request, "AssetNo")));
                return (object)asset ?? "false";
            };
            // Newest first, so RecordIds go down the list; the cursor is "Current" or the RecordId of the last asset the screen shows,
            // which may since have been deleted.
            methods["GetAssets"] = request =>
            {
                var assets = List("Assets").AsEnumerable();
                if (Text(request, "RecordId") != "Current")
                    assets = assets.Where(a => int.Parse(Text(a, "RecordId")) < int.Parse(Text(request, "RecordId")));
                return new JArray(assets.Take(AssetPage));
            };
            methods["AddUpdateAsset"] = request =>
            {
                var add = Text(request, "Operation") == "Add";
                if (add && List("Assets").Any(a => Same(Text(a, "AssetNo"), Text(request, "AssetNo")))) return "duplicate";
                var asset = add ? new JObject { ["RecordId"] = (List("Assets").Max(a => int.Parse(Text(a, "RecordId"))) + 1).ToString(), ["Image"] = "" }
                    : Find("Assets", "RecordId", Text(request, "RecordId"));
                if (asset == null) return "false";
                foreach (var field in new[] { "AssetNo", "AssetName", "AssetValue", "SerialNo", "Model", "CostCenter1", "Location", "Remarks" })
                    if (!add && field == "AssetNo") continue;
                    else asset[field] = Text(request, field);
                if (Text(request, "CachedImage") != "") asset["Image"] = Store(Convert.FromBase64String(Text(request, "CachedImage")));
                if (add) List("Assets").Insert(0, asset);
                return add || Text(request, "CachedImage") == "" ? "true" : Text(asset, "Image");
            };
            methods["DeleteAsset"] = request => Remove("Assets", "RecordId", Text(request, "RecordId"));
        }
    }
}
