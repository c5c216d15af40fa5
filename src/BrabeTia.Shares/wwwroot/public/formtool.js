// The public pages' form helpers, imported as a module.
