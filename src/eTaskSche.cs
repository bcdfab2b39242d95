/*
 * Defines numbered task status codes; value 3 is unassigned, so ENABLED is 4.
 */
namespace CalsaLix {
	internal enum eTaskSche: uint {
		eTaskSche_UNKNOWN = 0,
		eTaskSche_ERROR = 1,
		eTaskSche_SUCCESS = 2,
		eTaskSche_ENABLED = 4,
		eTaskSche_DISABLED = 5
	}
}
