global using Result = Tools.General.Result;
