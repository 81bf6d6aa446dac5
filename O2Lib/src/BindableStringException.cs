/*
 * Error raised when binding or expanding a template fails.
 */
using System;

namespace O2Lib {
	public class BindableStringException : Exception {
		public BindableStringException(string message) : base(message) { }
		public BindableStringException() : base() { }
	}
}
