/*
 * Holds the program's entry point, which takes the command-line arguments and returns without
 * acting on them.
 */
namespace OneTimePasswordCalculator {
  class Program {
    static void Main(string[] args) {
    }
  }
}
