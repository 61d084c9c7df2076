// Stand-in for the PCmover engine's contracts (Elretra.Pcmover.Contracts): the edition and edition id types.
namespace Elretra.Pcmover.Contracts
{
	// The editions under the engine's names, and the same editions under the UI's names.
	// Known from the X2P upgrade: Professional = PCMOVER, Express = ASVP; Home = PCMOVER_HOME.
	// Chosen from the names and the validation prefixes:
	//   Enterprise = PCMOVER_NOLICENSE (prefix "E"), EnterpriseFeds = PVP (prefix "G", the only FIPS edition),
	//   Business = BASE (prefix "B"), Reconfigurator = RBASE (prefix "R"), ImageMigrator = MBASE (prefix "M"),
	//   ProfileMigrator = TBASE (no name or prefix fits; a base edition with a validate type of its own).
	public enum PcmoverEdition
	{
		PCMOVER,
		PCMOVER_NOLICENSE,
		PCMOVER_HOME,
		PCMOVER_HOME_PLUS,
		PCMOVER_HOME_UPGRADE,
		SILENT,
		BASE,
		NBASE,
		BASE_PLUS,
		EBASE,
		TBASE,
		MBASE,
		RBASE,
		FBASE,
		SBASE,
		VHP,
		PVP,
		ASVP,

		Professional = PCMOVER,
		Enterprise = PCMOVER_NOLICENSE,
		EnterpriseFeds = PVP,
		Express = ASVP,
		Home = PCMOVER_HOME,
		Business = BASE,
		ImageMigrator = MBASE,
		ProfileMigrator = TBASE,
		Reconfigurator = RBASE
	}

	public class PcmoverEditionId
	{
		public PcmoverEdition Edition { get; }
		public string SubEditionId { get; }

		// Sub-edition ids of the Enterprise edition: "EVAL" (evaluation) and "PM", compared without case.
		public bool IsEnterpriseEval => string.Equals(SubEditionId, "EVAL", System.StringComparison.OrdinalIgnoreCase);
		public bool IsEnterprisePm => string.Equals(SubEditionId, "PM", System.StringComparison.OrdinalIgnoreCase);

		public PcmoverEditionId(PcmoverEdition edition, string subEditionId = "")
		{
			Edition = edition;
			SubEditionId = subEditionId ?? string.Empty;
		}
	}
}
