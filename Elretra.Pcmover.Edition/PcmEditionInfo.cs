/*
 * Maps a product edition to its validation settings: each constructor funnels into the EditionId
 * constructor, which runs SetEditionProperties to derive UseFips, ValidateType and
 * ValidationPrefix. Upgrade lets an X2P-typed instance switch to one of two other editions and
 * then recomputes the same settings.
 */
using System;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.Edition
{
	public enum UpgradeableEdition
	{
		None,
		X2P
	}

	public class PcmEditionInfo
	{
		/// <summary>
		/// Built with UpgradeableType None, so Upgrade on this shared instance returns false and
		/// leaves it unchanged.
		/// </summary>
		public static PcmEditionInfo CurrentInfo { get; } = new PcmEditionInfo(PcmoverEdition.PCMOVER);
		public PcmoverEditionId EditionId { get; protected set; }
		public PcmoverEdition Edition => EditionId.Edition;
		public string Oem { get; protected set; }
		public string Brand { get; protected set; }
		public UpgradeableEdition UpgradeableType { get; protected set; }
		public bool UseFips { get; protected set; }
		public string ValidationPrefix { get; protected set; }
		public int ValidateType { get; protected set; }

		public PcmEditionInfo(PcmoverEdition edition, string subEditionId = "") : this(new PcmoverEditionId(edition, subEditionId))
		{
		}

		/// <summary>
		/// Setting UpgradeableType after the chained constructor is harmless because
		/// SetEditionProperties never reads it.
		/// </summary>
		public PcmEditionInfo(UpgradeableEdition upgradeableType, PcmoverEdition edition, string subEditionId = "") : this(edition, subEditionId)
		{
			UpgradeableType = upgradeableType;
		}

		public PcmEditionInfo(PcmoverEditionId editionId)
		{
			EditionId = editionId;

			SetEditionProperties();
		}

		/// <summary>
		/// UseFips is true only for PVP. An edition with no case keeps its earlier ValidateType and
		/// ValidationPrefix, which are 0 and null on a new object.
		/// </summary>
		protected void SetEditionProperties()
		{
			UseFips = (Edition == PcmoverEdition.PVP); 

			switch (Edition)
			{
				case PcmoverEdition.PCMOVER:
				ValidateType = 1;
				ValidationPrefix = "P";
				break;

				case PcmoverEdition.PCMOVER_NOLICENSE:
				ValidateType = 4;
				ValidationPrefix = "E";
				break;

				case PcmoverEdition.PCMOVER_HOME:
				ValidateType = 8;
				ValidationPrefix = "H";
				break;

				case PcmoverEdition.PCMOVER_HOME_PLUS:
				ValidateType = 16;
				ValidationPrefix = "X";
				break;

				case PcmoverEdition.PCMOVER_HOME_UPGRADE:
				ValidateType = 32;
				ValidationPrefix = "i";
				break;

				case PcmoverEdition.SILENT:
				ValidateType = 2048;
				ValidationPrefix = "o";
				break;

				// BASE and BASE_PLUS get the same values, PVP shares ValidateType 4 with
				// PCMOVER_NOLICENSE, and ASVP shares 16 with PCMOVER_HOME_PLUS.
				case PcmoverEdition.BASE:
				ValidateType = 68;
				ValidationPrefix = "B";
				break;

				case PcmoverEdition.NBASE:
				ValidateType = 128;
				ValidationPrefix = "N";
				break;

				case PcmoverEdition.BASE_PLUS:
				ValidateType = 68;
				ValidationPrefix = "B";
				break;

				case PcmoverEdition.EBASE:
				ValidateType = 512;
				ValidationPrefix = "A";
				break;

				case PcmoverEdition.TBASE:
				ValidateType = 1024;
				ValidationPrefix = "L";
				break;

				case PcmoverEdition.MBASE:
				ValidateType = 4096;
				ValidationPrefix = "M";
				break;

				case PcmoverEdition.RBASE:
				ValidateType = 8192;
				ValidationPrefix = "R";
				break;

				case PcmoverEdition.FBASE:
				ValidateType = 16384;
				ValidationPrefix = "F";
				break;

				case PcmoverEdition.SBASE:
				ValidateType = 65536;
				ValidationPrefix = "5";
				break;

				case PcmoverEdition.VHP:
				ValidateType = 131072;
				ValidationPrefix = "S";
				break;

				case PcmoverEdition.PVP:
				ValidateType = 4;
				ValidationPrefix = "G";
				break;

				case PcmoverEdition.ASVP:
				ValidateType = 16;
				ValidationPrefix = "2";
				break;
			}
		}

		/// <summary>
		/// Matching ignores case through ToUpper. For example, "pro" on an X2P instance gives
		/// PCMOVER, ValidateType 1 and prefix "P". A null or empty name, an unknown name, or a
		/// non-X2P instance returns false with no state changed.
		/// </summary>
		public bool Upgrade(string upgradeName)
		{
			if (string.IsNullOrEmpty(upgradeName))
				return false;

			if (UpgradeableType == UpgradeableEdition.X2P)
			{
				switch (upgradeName.ToUpper())
				{
					case "EXPRESS":
						EditionId = new PcmoverEditionId(PcmoverEdition.ASVP);
						break;

					case "PRO":
						EditionId = new PcmoverEditionId(PcmoverEdition.PCMOVER);
						break;

					default:
						return false;

				}
				// Without this call, the stored ValidateType, ValidationPrefix and UseFips would
				// still describe the old edition.
				SetEditionProperties();
			}
			else
			{
				return false;
			}

			return true;
		}
	}
}
