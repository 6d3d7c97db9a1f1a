// Namespaces that the files name only in using directives and use no type of.
namespace ZALDEDEX.Logging { }
namespace ZALDEDEX.DevCom { }
namespace ZALDEDEX.DevCom.Bluetooth { }
namespace ZALDEDEX.WinForms.TypeSelect { }
namespace ZALDEDEX.CIE.Photometry { }
namespace ZALDEDEX.Quantities.SI { }
namespace ZALDEDEX.IO.ELVIFEN.Sensor { }
namespace Tools.Lighting { }
