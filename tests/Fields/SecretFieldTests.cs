/*
 * Tests check a secret field's show toggle and its stored-secret state. Marking a stored secret
 * for removal reports it through RemoveChanged, clears the typed value, hides the input again and
 * says the secret goes on save. Clicking again keeps the stored secret.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class SecretFieldTests : PageContext
{
    [Fact]
    public void A_stored_secret_is_shown_when_asked_removed_and_kept()
    {
        // Stored is true, so the field shows the stored-secret state with its remove button.
        string? value = "hunter2";
        bool? remove = null;
        IRenderedComponent<SecretField> secret = Render<SecretField>(parameters => parameters
            .Add(p => p.Label, "Password")
            .Add(p => p.Value, value)
            .Add(p => p.ValueChanged, typed => value = typed)
            .Add(p => p.Stored, true)
            .Add(p => p.RemoveChanged, removing => remove = removing));

        Assert.Equal("password", secret.Find("input").GetAttribute("type"));
        secret.Find(".field-secret__show").Click();
        Assert.Equal("text", secret.Find("input").GetAttribute("type"));

        // Marking removal sends true to RemoveChanged and null to ValueChanged, and turns the
        // input back into a password box.
        secret.Find(".field-secret__state button").Click();
        Assert.True(remove);
        Assert.Null(value);
        Assert.Equal("password", secret.Find("input").GetAttribute("type"));
        Assert.Equal(Words("Secret.RemovedOnSave"), secret.Find(".field-secret__state span").TextContent);

        // The same button undoes the removal, sending false.
        secret.Find(".field-secret__state button").Click();
        Assert.False(remove);
        Assert.Equal(Words("Secret.Stored"), secret.Find(".field-secret__state span").TextContent);
    }
}
