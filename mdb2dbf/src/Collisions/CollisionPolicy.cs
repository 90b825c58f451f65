/*
 * Declares five enum choices, implicitly numbered 0 (overwriteType) through 4 (askType) in
 * declaration order.
 */
namespace Collisions
{
	public enum CollisionPolicy
	{
		overwriteType,
		useType,
		skipType,
		uniqueType,
		askType
	}
}
