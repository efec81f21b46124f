/*
 * Publishes one post and only saves another through IAdmin, then checks that the mobile posts
 * route's JSON array lists the first post's post.title and not the second's.
 */
using Admin;
using System.Text.Json;

namespace BloggerDotCore.Tests;

[Collection("app")]
public class BuildTests(AppFixture app)
{
    [Fact]
    public async Task PublishedPostIsListedByTheMobileApiAndADraftIsNot()
    {
        var admin = app.Service<IAdmin>();
        await admin.PublishPost("NEWS", "Published one", "<p>body</p>", "author");
        await admin.SavePost("NEWS", "Draft one", "<p>body</p>", "author");

        var json = await app.Browser().GetStringAsync("/mobile/getmobile/10/posts");
        var titles = JsonDocument.Parse(json).RootElement.EnumerateArray().Select(x => x.GetProperty("post").GetProperty("title").GetString()).ToList();

        Assert.Contains("Published one", titles);
        Assert.DoesNotContain("Draft one", titles);
    }
}
