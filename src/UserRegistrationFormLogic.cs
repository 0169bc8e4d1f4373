using System;


// Classes in this file must be annotated with "public" so that the unit-tests can see it.
public static class UserRegistrationFormLogic
{
    // This method is designed so that it can be easily unit-tested.
    public static bool CheckPasswordStrength(string password, out string weakReasonMessage) {
        // Check for password length.
        if (password.Length < 8) {
            weakReasonMessage = "Password must be at least 8 characters long";
            // Length counts UTF-16 chars, so a surrogate pair counts as two toward the minimum of
            // 8.
            return false;
        }

        // Check for lowercase, uppercase and digits.
        bool foundLower = false;
        bool foundUpper = false;
        bool foundDigit = false;
        // The else-if chain classifies each char once; symbols and whitespace match none of these
        // and neither help nor hurt.
        foreach (char password_c in password) {
            if (Char.IsLower(password_c)) {
                foundLower = true;
            }
            else if (Char.IsUpper(password_c)) {
                foundUpper = true;
            }
            else if (Char.IsDigit(password_c)) {
                foundDigit = true;
            }
        }

        // Example: "abcdefgh1" fails for lacking an uppercase letter, while "Abcdefg1" passes.
        if (foundLower == false || foundUpper == false || foundDigit == false) {
            weakReasonMessage =
                "Password must contain at least one lowercase letter, one uppercase letter, and one digit";
            return false;
        }


        // The out parameter must be assigned on every path; null here signals no weakness.
        weakReasonMessage = null;
        return true;
    }
}
