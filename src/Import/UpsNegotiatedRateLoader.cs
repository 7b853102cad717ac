namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Progress window of the UPS negotiated rate import: runs the helper on a background worker
	/// as soon as it is shown, then closes and raises OnCommandCompleted.
	/// </summary>
	public class UpsNegotiatedRateLoader : CommandExecutor
	{
		public UpsNegotiatedRateLoader(UpsNegotiatedRateHelper helper, NegotiatedRateType rateType) : base(helper)
		{
			this.Text = string.Format("Progress - {0} rates", rateType);
			this.Load += (sender, e) => this.Execute();
		}
	}
}
