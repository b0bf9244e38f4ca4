// Stands for the library's embedded scripts, served by scripts.cpn as res:placeholder.js.
