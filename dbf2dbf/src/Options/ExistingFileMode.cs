/*
 * Numbers five modes, 0 to 4, for handling existing files.
 */
namespace Options {
	public enum ExistingFileMode {
		overwriteType=0,
		useType=1,
		skipType=2,
		uniqueType=3,
		askType=4
	}
}
