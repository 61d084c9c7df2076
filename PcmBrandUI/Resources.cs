/*
 * Resolves UI strings and image resource paths from an ordered list of resource managers chosen by
 * product edition, OEM and brand. Init takes these values from the current edition info or from
 * its arguments, and InitStrings rebuilds the list with edition-specific managers first and the
 * shared main resources last, so an earlier manager overrides a later one. GetString,
 * BuildImageResourceString and GetImagePath each call Init lazily while the list is null, then
 * scan it in order and use the first match.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Edition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;

namespace PcmBrandUI
{
  public static class Resources
  {
    /// <summary>
    /// Set only by the Init overloads and read only by InitStrings, which switches on them.
    /// </summary>
    private static PcmoverEdition _edition;
    private static string _oem = string.Empty;
    private static string _brand = string.Empty;

    public static List<ResourceManager> ResourceManagers { get; private set; }

    public static string GetString(string s)
    {
      if (ResourceManagers == null)
      {
        Init();
      }

      // Reads the property once so the null check and the lookup use the same list reference.
      var localResourceManagers = ResourceManagers;
      if (localResourceManagers == null)
      {
        return null;
      }

      // Returns the first manager's non-null value in list order, so an edition overlay wins over
      // the main strings; a key found nowhere yields null.
      return localResourceManagers.Select(rm => rm.GetString(s))
                                  .FirstOrDefault(result => result != null);
    }

    // we want this as a separate method so we can pass in alternate edition and OEM for emulation
    public static void Init()
    {
      _edition = PcmEditionInfo.CurrentInfo.Edition;
      _oem = PcmEditionInfo.CurrentInfo.Oem;
      _brand = PcmEditionInfo.CurrentInfo.Brand;

      InitStrings();
    }
    //left to make API backwards compatible
    public static void Init(PcmoverEdition Edition, string Oem, string Brand)
    {
      _edition = Edition;
      _oem = Oem;
      _brand = Brand;

      InitStrings();
    }

    /// <summary>
    /// Expects the edition, OEM and brand fields to be set first, which both Init overloads do.
    /// </summary>
    private static void InitStrings()
    {
      // create our resource list
      ResourceManagers = new List<ResourceManager>();

      // add a resource list depending on the current edition
      switch (_edition)
      {
        case PcmoverEdition.Professional:
          // The AOSPro brand uses the AOSBase and AOSPro managers in place of the Pro manager.
          if (_brand == "AOSPro")
          {
            ResourceManagers.Clear();
            ResourceManagers.Add(AOSBase.Resources.ResourceManager);
            ResourceManagers.Add(AOSPro.Resources.ResourceManager);
          }
          else
          {
            ResourceManagers.Add(Pro.Resources.ResourceManager);
          }
          break;
        case PcmoverEdition.Enterprise:
          // The evaluation and Pm variants add their overlay ahead of the Enterprise manager, so
          // their strings take priority.
          if (PcmEditionInfo.CurrentInfo.EditionId.IsEnterpriseEval)
          {
            ResourceManagers.Add(EnterpriseEval.Resources.ResourceManager);
          }
          else if (PcmEditionInfo.CurrentInfo.EditionId.IsEnterprisePm)
          {
            ResourceManagers.Add(EnterprisePm.Resources.ResourceManager);
          }

          ResourceManagers.Add(Enterprise.Resources.ResourceManager);
          break;
        case PcmoverEdition.EnterpriseFeds:
          ResourceManagers.Add(EnterpriseGov.Resources.ResourceManager);
          ResourceManagers.Add(Enterprise.Resources.ResourceManager);
          break;
        case PcmoverEdition.Express:
          if (_oem == "Intel")
          {
            ResourceManagers.Add(ExpressIntel.Resources.ResourceManager);
          }

          ResourceManagers.Add(X2P.Resources.ResourceManager);
          break;
        case PcmoverEdition.Home:
          ResourceManagers.Add(Home.Resources.ResourceManager);
          break;
        case PcmoverEdition.Business:
          ResourceManagers.Add(Business.Resources.ResourceManager);
          break;
        case PcmoverEdition.ImageMigrator:
          ResourceManagers.Add(Image.Resources.ResourceManager);
          break;
        case PcmoverEdition.ProfileMigrator:
          ResourceManagers.Add(PPM.Resources.ResourceManager);
          break;
        case PcmoverEdition.Reconfigurator:
          // Any other Reconfigurator OEM adds no edition manager, leaving only the main strings.
          if (_oem == "AOSLight")
          {
            ResourceManagers.Clear();
            ResourceManagers.Add(AOSBase.Resources.ResourceManager);
            ResourceManagers.Add(AOSLight.Resources.ResourceManager);
          }
          break;
        default:
          // The list was already assigned before the switch, so after this throw it stays empty
          // rather than null and later calls will not retry Init.
          throw new NotImplementedException(string.Format("PcmBrandUi for {0} not implemented.", _edition));
      }

      // add our main strings last...this needs be evaluated after edition / brand
      ResourceManagers.Add(Properties.Resources.ResourceManager);
    }

    public static string BuildImageResourceString(string s)
    {
      if (ResourceManagers == null)
      {
        Init();
      }

      // this just removes ".png" from any resource name.
      if (s.EndsWith(".png"))
      {
        // For example, "logo.png" becomes "logo" before the lookup.
        s = s.Substring(0, s.Length - 4);
      }

      // check each resource until we find it, then build the resource string
      for (int i = 0; ResourceManagers != null && i < ResourceManagers.Count; i++)
      {
        if (ResourceManagers[i].GetObject(s) != null)
        {
          // The path does not depend on which manager matched; with an assembly named PcmBrandUI
          // and s "logo" it is "/PcmBrandUI;component/Resources/logo.png".
          return "/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/" + s + ".png";
        }
      }

      return null;
    }

    public static SplashScreen GetSplashScreen()
    {
      string path = GetImagePath("splash");
      return new SplashScreen(Assembly.GetExecutingAssembly(), path);
    }

    // Example ImageName "splash", could be "splash_cs"
    private static string GetImagePath(string ImageName)
    {
      if (ResourceManagers == null)
      {
        Init();
      }
      // With culture "cs", each manager is checked for "splash_cs" before "splash", so an earlier
      // manager's default beats a later manager's localized image.
      string uiLang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
      var assemblyNameLength = Assembly.GetExecutingAssembly().GetName().Name.Length + 1; // +1 to eat the first '.'
      for (int i = 0; ResourceManagers != null && i < ResourceManagers.Count; i++)
      {
        // try to load the localized version
        if (ResourceManagers[i].GetObject(ImageName + "_" + uiLang) != null)
        {
          // Example: BaseName "PcmBrandUI.Pro.Resources" gives
          // "PcmBrandUI.Pro.Resources\splash_cs.png", trimmed to "Pro.Resources\splash_cs.png",
          // then "Pro\Resources\splash_cs.png".
          return (ResourceManagers[i].BaseName + "\\" + ImageName + "_" + uiLang + ".png").Substring(assemblyNameLength).Replace(".Resources", "\\Resources");
        }

        // try to load the default
        if (ResourceManagers[i].GetObject(ImageName) != null)
        {
          return (ResourceManagers[i].BaseName + "\\" + ImageName + ".png").Substring(assemblyNameLength).Replace(".Resources", "\\Resources");
        }
      }

      // Reached when no manager holds either name, or when the list is null.
      return null;
    }
  }
}
