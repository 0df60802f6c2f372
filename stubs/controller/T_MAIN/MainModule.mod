MODULE MainModule
    VAR num counter := 0;
    PERS string message := "ready";
ENDMODULE
