namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The outcome of flying the route at one level in the wind analysis.
	/// </summary>
	enum WindAnalysisModelResult
	{
		Success,
		NotAvailable,
		IncompleteForecast,
		CannotReachAltitude,
	}
}
