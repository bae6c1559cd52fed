// Stand-in for plug-ins that the game's files import but use nothing from (DOTween, Prime31, the ads
// manager, Belvevo extensions, IWUtils): empty namespaces so the `using` lines compile; and the file
// browser plug-in, which the game holds only as a serialized field.
namespace DG.Tweening { }
namespace Prime31 { }
namespace AdsManager { }
namespace Belvevo.Extensions { }
namespace IWUtils { }

/// <summary>The file browser component: referenced by one serialized field, never called.</summary>
public class FileBrowser : UnityEngine.MonoBehaviour { }
