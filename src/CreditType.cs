/*
 * Kinds of credit entry: title, one or two columns, image, or empty space.
 */
using UnityEngine;

public enum CreditType {
	Title,
	SingleColumn,
	TwoColumns,
	Image,
	EmptySpace
}
