/*
 * An attribute that takes a Type argument, which its constructor discards.
 */
using System;

public sealed class MonoPInvokeCallbackAttribute : Attribute {
	public MonoPInvokeCallbackAttribute(Type type) {
	}
}
