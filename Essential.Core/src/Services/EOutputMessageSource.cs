/*
 * Labels the subsystem that produced an output line; Parser is fixed at zero and each later member
 * counts up by one.
 */
namespace Essential.Core.Services
{
    public enum EOutputMessageSource
	{
		Parser = 0,
        Application,
        FullValidation,
        Generation,
        Transformation,
        MsTransform,
        Interpreter,
        CodeGeneration,
        COE,
	}
}
