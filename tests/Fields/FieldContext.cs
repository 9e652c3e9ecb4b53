using Microsoft.Extensions.DependencyInjection;
using Misadex.Application;
using Misadex.Application.Failures;
using Misadex.Application.Results;

namespace Misadex.Tests.Fields;

/// <summary>What a host gives the fields: the texts, the failure words, the clock; scripts answer loosely.</summary>
public abstract class FieldContext : BunitContext
{
	protected FieldContext()
	{
		JSInterop.Mode = JSRuntimeMode.Loose;
		Services.AddLocalization();
		Services.AddFailureTextFallback<OwnWords>();
		Services.AddSingleton(TimeProvider.System);
		SetRendererInfo(new Microsoft.AspNetCore.Components.RendererInfo("Server", isInteractive: true));
	}

	/// <summary>Leaves each error to its own message.</summary>
	private sealed class OwnWords : IFailureTextFallback
	{
		public string? TextFor(ResultError error) => null;
	}
}
